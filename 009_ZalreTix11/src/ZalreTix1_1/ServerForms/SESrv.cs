/*
 * Hidden tray form that starts the application and then relays service events to the user.
 * SESrv_Load creates the license manager and runs InitPrimaryLayer, which covers the setup wizard,
 * database, configuration and profile. It then starts the remote server and InitSEComponents,
 * which starts the services and the peer monitor. When the monitor reports the local peer as
 * monitored, PeerMonitor_MonitoringStateChanged runs once: it verifies the license, checks the
 * time bomb and server block, starts networking, search and notifications, and marks startup
 * finished. Service events are posted to the UI thread and shown as taskbar notifications through
 * Notify. The form also acts as the form and message-box provider for other layers, running that
 * work on its own thread, and on close it hands final cleanup to a pool thread that signals
 * ClosingHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

using ZalreTix1_1.UI;
using ZalreTix1_1.Export.Remotable;
using ZalreTix1_1.UI.TODO;
using CustomUIControls;
using Com.EltaNex.Applications;
using Com.EltaNex.Common;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.ToolBox.Security;
using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.UI;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using UpdaterInterfaces;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using SEInterfaces.SearchEngine;

using Windows;

using Characteristics = SEInterfaces.PeerCharacteristic;
namespace ZalreTix1_1.ServerForms
{
    using Configuration;
    using DbManager = Com.EltaNex.Common.Db.Access.DbManager;
    using Global = Com.EltaNex.Common.Global;
    using SEInterfaces;
    using SEInterfaces.MsgBox;
    using LicenseManager = AppLicenseLib.ILicenseManager;
    using SEInterfaces.MsgBox.NewUI;
    using Com.EltaNex.Logger;

    /// <summary>
    /// Tray-resident host form for the whole application. The constructor publishes it through the
    /// static Instance property and registers it with the dialog, printer, taskbar and form-creator
    /// helpers, so code anywhere can show forms and message boxes through it. Because those helpers
    /// may call in from any thread, the form and message-box methods below check InvokeRequired and
    /// run their work on this form's UI thread.
    /// </summary>
    public class SESrv : Form, IFormCreator, IMessageBoxHelper
    {
        /// <summary>
        /// Root data folder, empty until InitPrimaryLayer copies the wizard's folder into it;
        /// Path.Combine with an empty root yields a path relative to the current directory, so the
        /// folder helpers below must run after that point.
        /// </summary>
        private static string se_folder_path = "";
        internal static string WINDOW_NAME = "ZalreTix";
        /// <summary>
        /// Deferred-install flag written by licenseManager_PostInstallOrVerify through the
        /// IsDeferred setter; the getter only consults it for license types other than Registered,
        /// Evaluation and ServerError.
        /// </summary>
        bool isDeferred = false;
        bool isLicensed = false;
        bool isStartUp = false;
        /// <summary>
        /// Manual-reset event created unsignalled; ClosingThread sets it once its cleanup finishes,
        /// whether or not that cleanup threw, and ClosingHandler exposes it so other code can wait
        /// for shutdown to complete.
        /// </summary>
        private static readonly ManualResetEvent m_closing_handler = new ManualResetEvent(false);
        IDocumentService m_ds = null;
        IFolderService m_fs = null;
        IGroupService m_gs = null;
        /// <summary>
        /// Main user window, or null when none is open. ShowHMI rebuilds it when null or disposed;
        /// the close paths set it back to null.
        /// </summary>
        Form m_hmi = null;
        IPeerService m_ps = null;
        /// <summary>
        /// Remote server created by StartRemoteServer during Load. If its construction throws the
        /// field stays null, and RegisterRemoteFactory then skips registration.
        /// </summary>
        private static RemoteServer m_rs = null;
        /// <summary>
        /// Set by UpdateAvailable after the server-block check passes; from then on a left click on
        /// the tray icon shows the update balloon again.
        /// </summary>
        bool m_updateAvailable = false;
        IVirtualSpaceService m_vss = null;
        const string HISTORY_DIR_NAME = "history";
        const string INCOMING_DIR_NAME = "incoming";
        /// <summary>
        /// Set to 1 just before the main UI is closed on request (console command or window
        /// message), so hmi_Closed closes only that window; left at 0, a closing UI takes this form
        /// and the application down with it. hmi_Closed resets it to 0.
        /// </summary>
        int m_stopUIOnly = 0;
        /// <summary>
        /// Startup latch: 0 until the first monitored-state event for the local peer;
        /// PeerMonitor_MonitoringStateChanged swaps it to 1 with Interlocked.CompareExchange so the
        /// startup sequence runs at most once.
        /// </summary>
        int m_srvLoaded = 0;

        public const String SE_PATH_CONFIG_KEY = "se_path";

        #region Runtime Config
        System.ComponentModel.IContainer components = null;
        /// <summary>
        /// True only while licenseManager_PostInstallOrVerify runs; that method's finally block
        /// resets it.
        /// </summary>
        bool isInPostInstall = false;
        #endregion

        /// <summary>
        /// Single monitoring window shared by all callers of ShowMonitoringPane; its Closed handler
        /// clears it so the next call builds a fresh one.
        /// </summary>
        private static Form monitoringForm;

        /// <summary>
        /// Builds the hidden tray form. showUI is kept for the end of startup, where ShowHMI is
        /// called when it is true; showConsole only adds diagnostic output. Licensing and services
        /// are not touched here: that work starts in SESrv_Load.
        /// </summary>
        public SESrv(bool showUI, bool showConsole)
        {
            // Published first, so Instance and the static helpers registered below already resolve
            // to this form.
            instance = this;

            // SystemEvents holds this handler statically; OnClosed removes it. A clock change
            // re-runs the time-bomb check unless StopBombing has been called.
            Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);

            this.Size = new System.Drawing.Size(0, 0);

            this.showUI = showUI;


            // Creates the tray icon and its menu; localization and LoadSystrayMenuImage below need
            // these items to exist, and the texts set there are mostly resource keys that the next
            // two calls replace with localized text.
            InitializeComponent();

            LocalizedString.LocalizeMenu(this.systrayContextMenu, false);
            LocalizedString.LocalizeComponents(this);
            LoadSystrayMenuImage();


            //initialize DialogBox Me global var
            MessageBoxHelper.Init(this);
            UILogic.Forms.DialogBox.Init(this);
            UILogic.Printer.PrinterManager.Init(this);

            //initialize TaskBar progression 
            UILogic.ProgressBar.TaskBarManager.Init(this);

            //stocker dans UILogic l'objet pour la gestion des fenetres
            UILogic.FormCreatorProvider.Init(this);

            // The Log item appears only when logging is enabled for this system.
            this.menuShowLog.Visible = SystemSpecific.Instance.LogEnable;

            // Prints every embedded resource name and the UI thread's hash code, which helps when
            // checking which thread later callbacks run on.
            if (showConsole)
            {
                Assembly questionsAssembly = Assembly.GetExecutingAssembly();
                foreach (string resource in questionsAssembly.GetManifestResourceNames()) Console.WriteLine(resource);
                Console.Out.WriteLine("\nUI Thread: {0}\n", Thread.CurrentThread.GetHashCode());
            }
        }

        /// <summary>
        /// Reacts to the private message WM_APP + 1 posted to this window. wParam 2 closes the
        /// whole application; 1 and 3 close only the main UI, setting m_stopUIOnly to 1 first so
        /// hmi_Closed keeps this form alive. Any other wParam only clears m_stopUIOnly. Every
        /// message, handled or not, still goes to the base procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x8001) // WM_APP + 1
            {
                m_stopUIOnly = 0;
                switch ((int) m.WParam)
                {
                    case 0x02:  // Quit
                        Close();
                        break;

                    case 0x01:  // Close UI
                    case 0x03:  // Remote HWND Loaded
                        // With no UI open, a close-UI request has nothing to do and leaves the
                        // flag at 0.
                        if (m_hmi != null)
                        {
                            m_stopUIOnly = 1;
                            m_hmi.Close();
                            m_hmi = null;
                        }
                        break;
                }
            }
            base.WndProc(ref m);
        }

        #region Properties
        public static string SEFolderPath
        {
            get
            {
                return se_folder_path;
            }
        }

        /// <summary>
        /// Constructor argument: when true, the startup sequence ends by opening the main UI.
        /// </summary>
        private readonly bool showUI;
        private long lastClick;
        
        public static SESrv Instance
        {
            get { return instance; }
        }

        private static SESrv instance;

        /// <summary>
        /// Null until LoadLicense runs in SESrv_Load; the time-bomb, verification and server-block
        /// code all read it through this property.
        /// </summary>
        public LicenseManager LicenseManager
        {
            get { return this.licenseManager; }
        }
        private LicenseManager licenseManager;

        /// <summary>
        /// False until the startup sequence in PeerMonitor_MonitoringStateChanged completes, and
        /// not set back to false afterwards; ShowHMI returns early and the tray menu refuses to
        /// open while it is false.
        /// </summary>
        public bool IsStartUp
        {
            get { return isStartUp; }
        }
        #endregion

        #region Conference
        /// <summary>
        /// Routes a conference message. ConferenceManager first tries to add it to an open
        /// conference with this id; only when that fails is a new conference window considered.
        /// Messages the local peer sent itself, other than join requests, and messages with no
        /// target group are dropped at that point. Otherwise a window opens wired to the send,
        /// accept and refuse handlers below. In a moderated group a non-moderator still sees join
        /// requests, but with the buttons disabled, leaving the decision to a moderator.
        /// </summary>
        public void AddMessageToConf(Guid _id, ConferenceType _type, IPeer _from, IGroup _to, string _msg)
        {
            if (!ConferenceManager.Get().AddMessageToConf(_id, _type, _from, _to, _msg))
            {
                if ((_type != ConferenceType.JoinAsked && _from.Equals(m_ps.Local)) || _to == null)
                    return;

                ConferenceManager.Get().ShowConference(this, _id, _type, _from, _to, _msg,
                    new Conference.SendMessage(conf_SendMessageHandler),
                    new Conference.Accepted(conf_AcceptedHandler),
                    new Conference.Refused(conf_RefusedHandler));

                if (_type == ConferenceType.JoinAsked && _to.HasModerator && !_to.IsModerator(m_ps.Local))
                    ConferenceManager.Get().DisableConfButtons(_id);
            }
        }

        /// <summary>
        /// Sends one conference message to every recipient in the list, each peer or group through
        /// its own SendMessageForConf; items of any other type are skipped. Any exception thrown
        /// during the argument checks or a send ends the loop and is shown in an error box, so
        /// recipients after a failing one get nothing.
        /// </summary>
        public void conf_SendMessageHandler(Guid confid, IList _to, string _msg)
        {
            try
            {
                Assert.IsValid(_to);
                Assert.True(StringUtilities.IsValid(_msg));
                foreach (object target in _to)
                {
                    if (target is IPeer)
                        ((IPeer)target).SendMessageForConf(confid, _msg);
                    else if (target is IGroup)
                        ((IGroup)target).SendMessageForConf(confid, _msg);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// Runs when the local user, acp, accepts a request from _newPeer. For a join the group is
        /// first told JoinAccepted with a localized text naming acceptor, peer and group, then the
        /// peer is joined; for a leave LeaveAccepted is sent and the peer removed. Other conference
        /// types fall through without action, and errors appear in an error box instead of
        /// propagating to the conference window.
        /// </summary>
        private static void conf_AcceptedHandler(ConferenceType confType, Guid ConferenceId, IPeer acp, IPeer _newPeer, IGroup _grp)
        {
            try
            {
                Assert.IsValid(_newPeer);
                Assert.IsValid(_grp);
                string msg;
                switch (confType)
                {
                    case ConferenceType.JoinAsked:
                        msg = LocalizedString.Get("peer_accepted", acp.Name, _newPeer.Name, _grp.Name);
                        _grp.AskForAction(_newPeer, ConferenceId, GroupAction.JoinAccepted, msg);
                        _grp.Join(_newPeer, msg, false);
                        break;
                    case ConferenceType.LeaveAsked:
                        msg = LocalizedString.Get("peer_left_accepted", acp.Name, _newPeer.Name, _grp.Name);
                        _grp.AskForAction(_newPeer, ConferenceId, GroupAction.LeaveAccepted, msg);
                        _grp.Leave(_newPeer, msg);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// Handles a refusal by acp. A refused join removes the requester from the local copy of
        /// the group, then sends JoinRefused twice: once addressed to the requester's id with the
        /// text under the "msg" argument, once through the group. A refused leave keeps the peer in
        /// the group, messages it directly and announces LeaveRefused to the group.
        /// </summary>
        private static void conf_RefusedHandler(Conference conf, IPeer acp, IPeer _newPeer, IGroup _grp)
        {
            try
            {
                Assert.IsValid(_newPeer);
                Assert.IsValid(_grp);
                string msg;
                switch (conf.Type)
                {
                    case ConferenceType.JoinAsked:
                        msg = LocalizedString.Get("peer_refused", acp.Name, _newPeer.Name, _grp.Name);
                        _grp.DeletePeerLocally(_newPeer.Id, false);
                        Dictionary<string, object> actionArgs = new Dictionary<string, object>();
                        actionArgs.Add("msg", msg);
                        _grp.AskForActionForPeer(_newPeer.Id, conf.Id, GroupAction.JoinRefused, actionArgs);
                        _grp.AskForAction(_newPeer, conf.Id, GroupAction.JoinRefused, msg);
                        break;
                    case ConferenceType.LeaveAsked:
                        msg = LocalizedString.Get("peer_left_refused", acp.Name, _newPeer.Name, _grp.Name);
                        _newPeer.SendMessage(msg);
                        _grp.AskForAction(_newPeer, conf.Id, GroupAction.LeaveRefused, msg);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }
        #endregion

        #region SEMessageRelay
      
        /// <summary>
        /// Puts the disabled logo in the tray until startup reaches Ready, where the active logo
        /// replaces it, and loads the menu icons. A failure is only traced, leaving the remaining
        /// items without icons while the constructor carries on.
        /// </summary>
        private void LoadSystrayMenuImage()
        {
            try
            {
                this.SESystrayIcon.Icon = ImageHelper.GetIcon("image.LogoDisabled");

                this.menuShowMonitoring.Image = ImageHelper.GetBitmap("Menu.Monitoring");
                this.menuShowConfiguration.Image = ImageHelper.GetBitmap("Menu.Configuration");
                this.menuReportBug.Image = ImageHelper.GetBitmap("Menu.BugReport");
                this.menuShowConsole.Image = ImageHelper.GetIcon("image.LogoSE").ToBitmap();
                this.menuFindUpdate.Image = ImageHelper.GetIcon("updater").ToBitmap();
                this.menuShowHideNotif.Image = ImageHelper.GetBitmap("Menu.Notif.Config");
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error while Loading images/icon for the systray: " + e);
            }
        }

        /// <summary>
        /// Opens or brings forward the main UI, but only after startup has finished. A new
        /// container is built when there is no window or the old one was disposed; when its content
        /// is the main SEUIMain view it receives this service, the five services, the history and
        /// incoming folders and the license manager. The window also becomes the main window for
        /// form creation, and its Closed event decides whether the application quits with it.
        /// </summary>
        private void ShowHMI()
        {
            if (!this.IsStartUp) return;

            if (m_hmi == null || m_hmi.IsDisposed)
            {
                IDynamicFormContainer container = UIManager.CreateUI();
                m_hmi = container.Form;

                SEUIMain content = container.Content as SEUIMain;
                if (content != null)
                {
                    content.Service = this;
                    content.InitSECore(m_vss, m_ps, m_gs, m_ds, m_fs, Path.Combine(se_folder_path, HISTORY_DIR_NAME), Global.Data.IncomingDirectoryPath, licenseManager);

                }
                UILogic.FormCreatorProvider.MainWindow = m_hmi;
                m_hmi.Closed += hmi_Closed;
            }
            // Runs for new and existing windows alike, so a minimized UI is restored and raised.
            m_hmi.WindowState = FormWindowState.Normal;
            m_hmi.Show();
            m_hmi.Activate();
            m_hmi.BringToFront();
        }

        /// <summary>
        /// With a UI open only that window is closed here; hmi_Closed then closes this form because
        /// m_stopUIOnly is 0, so quitting passes through the UI's own closing first. Without a UI
        /// this form closes directly.
        /// </summary>
        private void menuQuit_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Quit application");

            if (m_hmi != null)
            {
                // delay the closing of this form if we have a Ui to close.
                m_hmi.Close();
            }
            else
                Close();
        }

        private void menuShowConsole_Click(object sender, EventArgs e)
        {
            ShowHMI();
        }

        /// <summary>
        /// Opens the platform log console; failures appear in an error box owned by this form's
        /// handle.
        /// </summary>
        private void menuShowLog_Click(object sender, EventArgs e)
        {
            try
            {
                SystemSpecific.Instance.ShowConsole();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(this.SafeGetHandle(), ex);
            }
        }

        private void menuShowMonitoring_Click(object sender, EventArgs e)
        {
            SESrv.ShowMonitoringPane();
        }

        /// <summary>
        /// Open the monitoring pannel and bring on top
        /// </summary>
        internal static void ShowMonitoringPane()
        {
            // The form holding the pane is built once; later calls only restore, raise and repaint
            // it.
            if (monitoringForm == null)
            {
                UI.Panes.MonitoringPane panel = new ZalreTix1_1.UI.Panes.MonitoringPane();
                monitoringForm = panel.Embed();
                // Clearing the static on close lets the next call build a new window instead of
                // touching a disposed one.
                monitoringForm.Closed += new EventHandler(monitoringForm_Closed);
                monitoringForm.Show();
            }
            else
            {
                monitoringForm.WindowState = FormWindowState.Normal;
                monitoringForm.BringToFront();
                monitoringForm.Refresh();
            }
        }

        static void monitoringForm_Closed(object sender, EventArgs e)
        {
            monitoringForm = null;
        }

        private void menuReportBug_Click(object sender, EventArgs e)
        {
            this.ReportBug();
        }

        /// <summary>
        /// Fetches the notification log form for today's logger and shows it on top. The lock on
        /// this form serialises callers, and m_nlf keeps the last form returned.
        /// </summary>
        public void ShowNotifLogs()
        {
            lock (this)
            {
                m_nlf = NotificationLoggerForm.Get(UI.NotificationLogger.GetLogger(DateTime.Now));
                m_nlf.Show();
                m_nlf.BringToFront();
            }
        }

        NotificationLoggerForm m_nlf;
        /// <summary>
        /// Opens the configuration window over every registered configuration section.
        /// ShowNotificationConfiguration below opens the same window on its notification plugin
        /// tab; failures in either appear in an error box.
        /// </summary>
        public void ShowConfiguration()
        {
            try
            {
                SEConfiguration frm = SEConfiguration.GetSEConfiguration(Com.EltaNex.Common.Configuration.Initializer.GetIInitializableDic());
                frm.Show();
                frm.SelectedTab = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(this.SafeGetHandle(), ex);
            }
        }

        public void ShowNotificationConfiguration()
        {
            try
            {
                SEConfiguration frm = SEConfiguration.GetSEConfiguration(Com.EltaNex.Common.Configuration.Initializer.GetIInitializableDic());
                frm.Show();
                frm.SelectedTab = "ConfigNotificationPlugin";
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(this.SafeGetHandle(), ex);
            }
        }

        /// <summary>
        /// Opens the bug report form prefilled with the local peer id as user id.
        /// </summary>
        public void ReportBug()
        {
            BugReport.BugReportForm f = new BugReport.BugReportForm();
            f.UserId = Global.Data.PeerId;
            f.Show(this.ParentForm);
        }

        private void menuShowConfiguration_Click(object sender, EventArgs e)
        {
            this.ShowConfiguration();
        }
        /// <summary>
        /// The balloon only appears once an update is known, so clicking it starts the updater.
        /// </summary>
        private void SESystrayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            this.LaunchUpdate();
        }


        /// <summary>
        /// Starts the external updater if an updater helper exists. When an update URL is known it
        /// is passed after --update with every double quote removed, so it stays one quoted
        /// argument: a URL text a"b becomes --update "ab". The updater must sit in the application
        /// folder; otherwise an alert is shown and nothing starts. The process runs in that folder,
        /// and any exception is only traced.
        /// </summary>
        public void LaunchUpdate()
        {
            try
            {
                if (UpdaterHelper.Instance != null)
                {
                    IUpdaterInfo info = UpdaterHelper.Instance.UpdaterInfo;

                    String updaterParam = String.Empty;

                    if (!String.IsNullOrEmpty(info.UpdateURL))
                        updaterParam = String.Format("--update \"{0}\"", info.UpdateURL.Replace("\"", String.Empty));

                    String updaterFullname = Path.Combine(Program.CurrentApplicationPath, "TallaVik.exe");

                    //existence verification
                    if (!File.Exists(updaterFullname))
                    {
                        MessageBoxHelper.Get().ShowAlert("Message.UpdaterNotFound");
                        return;
                    }

                    //run update program
                    ProcessStartInfo pInfo = new ProcessStartInfo(updaterFullname);
                    pInfo.WorkingDirectory = Program.CurrentApplicationPath;
                    pInfo.Arguments = updaterParam;
                    Process.Start(pInfo);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Not fatal error: " + ex);
            }
        }

        private void menuFindUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                this.LaunchUpdate();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private void SESystrayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowHMI();
        }

        /// <summary>
        /// Only a left click re-shows the update balloon, and only after an update was reported.
        /// </summary>
        private void SESystrayIcon_MouseUp(object sender, MouseEventArgs e)
        {
            if (m_updateAvailable && e.Button == MouseButtons.Left) ShowUpdateBalloon();
        }
        
        /// <summary>
        /// Runs when the main UI closes. A close event (FormClosedEventArgs or ClosingEventArgs)
        /// with m_stopUIOnly at 0 means the user closed the UI, so the whole application closes
        /// too; a close requested as UI-only keeps this form. The flag and window reference are
        /// then cleared and the form-creator's main window unset, so the next ShowHMI builds a
        /// fresh UI.
        /// </summary>
        void hmi_Closed(object sender, EventArgs e)
        {
            if (e is FormClosedEventArgs || e is ClosingEventArgs)
	        {
                if(m_stopUIOnly == 0)
                    Close();
            }
            m_stopUIOnly = 0;
            m_hmi = null;

            //initialize TaskBar -> desactivated
            UILogic.FormCreatorProvider.MainWindow = null;
        }

        /// <summary>
        /// Clears leftover files from two folders under the data root: the localized files folder
        /// and temp, both walked through every subfolder. In the files folder only read-only files
        /// are removed; in temp every file is. Each file is made writable and securely deleted,
        /// with a 10 ms pause after each deletion; a failing file is traced and skipped, and the
        /// folders themselves remain. SESrv_Load runs this on its own thread.
        /// </summary>
        private static void DeleteTemporaryFiles()
        {
            string[] tempDirs = {Path.Combine(se_folder_path, LocalizedString.Get("files_node")), Path.Combine(se_folder_path, "temp")};
            bool[] _securedDirs = {false, true};
            for (int d = 0; d < tempDirs.Length; d++)
            {
                if (Directory.Exists(tempDirs[d]))
                {
                    string[] filePaths = Directory.GetFiles(tempDirs[d], "*", SearchOption.AllDirectories);
                    foreach (string path in filePaths)
                    {
                        try
                        {
                            if (_securedDirs[d] || FileHelper.IsReadOnly(path))
                            {
                                FileHelper.SetReadWrite(path);
                                FileHelper.SecureFileDelete(path);
                                Thread.Sleep(10);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("Cannot delete at startup : {0}", ex.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the hidden .repository folder under the data root and hands it to DbManager as
        /// the content save path. After Create a new DirectoryInfo is made because the old object's
        /// cached state still describes the folder as absent; the Hidden bit is added only if
        /// missing.
        /// </summary>
        private static void InitContentManager()
        {
            // save offline content in .repository edb.
            string savePath = Path.Combine(se_folder_path, ".repository");
            DirectoryInfo savePathInfo = new DirectoryInfo(savePath);
            if (!savePathInfo.Exists)
            {
                savePathInfo.Create();
                savePathInfo = new DirectoryInfo(savePath);
            }
            if ((savePathInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                savePathInfo.Attributes |= FileAttributes.Hidden;
            }
            DbManager.ContentSavePath = savePath;
        }

        #region Commands
        /// <summary>
        /// Runs one console command. p[0] is the command word and later elements its arguments, so
        /// an empty array throws IndexOutOfRangeException. closeUI closes only the UI, set changes
        /// an in-memory setting, show prints diagnostics, stopnet and startnet toggle networking;
        /// anything else prints an unknown-command line.
        /// </summary>
        public void ExcuteCmd(string[] p)
        {
            switch(p[0])
            {
                case "closeUI":
                    Console.Out.WriteLine(" ... Close UI");
                    if (m_hmi != null)
                    {
                        // Marks the close as UI-only so hmi_Closed keeps the application running.
                        m_stopUIOnly = 1;
                        m_hmi.Close();
                        m_hmi = null;
                    }
                    break;
                case "set":
                    // "set key" stores "true" and "set key value" stores the trimmed value;
                    // further arguments are ignored and the change lives in memory only. Example:
                    // set verbose gives verbose = true, set level 3 gives level = 3.
                    if (p.Length < 2)
                        Console.Out.WriteLine("Usage: set <key> [<value>]");
                    else
                        if (p.Length == 2)
                            AppConfigManager.SetInMemorySettings(p[1].Trim(), "true");
                        else
                            AppConfigManager.SetInMemorySettings(p[1].Trim(), p[2].Trim());
                    break;
                case "show":
                    // show without a subject, or with a subject not listed below, prints nothing.
                    if (p.Length > 1)
                    {
                        if (p[1] == "threads")
                        {
                            ProcessThreadCollection ths = Process.GetCurrentProcess().Threads;
                            Console.Out.WriteLine("\n - {0} Thread running -\n", ths.Count);
                            foreach (ProcessThread th in ths)
                                Console.Out.WriteLine("Thread [{0}] - {1}:\n", th.Id, th.ThreadState + (th.ThreadState == System.Diagnostics.ThreadState.Wait ? "(" + th.WaitReason + ")" : ""));
                        }
                        else if (p[1] == "transfert")
                        {
                            // Prints the number of incomplete files, then lets the virtual space
                            // dump its transfers.
                            int incompletes = m_ds.CountIncomplete();
                            Console.Out.WriteLine("\n - {0} Files incompletes -\n", incompletes);
                            m_vss.DumpTransfert();
                        }
                        else if (p[1] == "groups")
                        {
                            List<IGroup> groups = new List<IGroup>();
                            m_gs.GetKnownGroups(groups);
                            foreach (IGroup g in groups)
                                Console.Out.WriteLine("\t{2} Group: {0} [{1}] ", g.Name, g.Id, Global.PeerMonitor.IsMemberOfGroup(g.Id, Global.Data.PeerId) ? "o" : "x");
                        }
                        else if (p[1] == "marked")
                        {
                            Console.Out.WriteLine();
                            Console.Out.WriteLine("Marked Messages: ");
                            m_vss.DumpMarkedMessages();
                        }
                        else if (p[1] == "members")
                        {
                            Console.Out.WriteLine();
                            // Needs the group id in p[2]; this break leaves the whole switch. Text
                            // that is not a Guid throws inside the try below and is printed as an
                            // invalid command.
                            if (p.Length <= 2)
                            {
                                Console.Out.WriteLine("Group id must be specified!");
                                break;
                            }
                            try
                            {
                                Guid groupId = new Guid(p[2]);
                                Console.Out.WriteLine("Members of the group [{0}]", groupId);
                                List<Guid> ids = Global.PeerMonitor.GetGroupMembers(groupId);
                                foreach (Guid id in ids)
                                {
                                    IPeer m = m_ps.LoadPeerById(id);
                                    // Ids whose peer cannot be loaded print as ??? next to the id.
                                    Console.Out.WriteLine("\t- Peer: {0} [{1}] ", m == null ? " ??? " : m.Name, id);
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.Out.WriteLine("Command invalid: {0}", ex);
                            }
                        }
                        else if (p[1] == "test")
                        {
                            try
                            {
                                Console.Out.WriteLine();
                                ObjectServiceSingleton.Get().Dump();
                            }
                            catch (Exception ex)
                            {
                                Console.Out.WriteLine("Command invalid: {0}", ex);
                            }
                        }
                        else if (p[1] == "peers")
                        {
                            Console.Out.WriteLine();
                            // Prints the relay state first: a connected relay, no relay with its
                            // message, or a named disconnected relay; any other state prints
                            // server, state and message together.
                            switch (Global.PeerMonitor.RelayState.State)
                            {
                                case RelayState.Connected:
                                    Console.Out.WriteLine("Relay: " + Global.PeerMonitor.RelayState.RelayServer + " Connected");
                                    break;
                                case RelayState.Disconnected:
                                    if (Global.PeerMonitor.RelayState.RelayServer == null)
                                        Console.Out.WriteLine("No Relay Connected!  (" + Global.PeerMonitor.RelayState.Message + ")");
                                    else
                                        Console.Out.WriteLine("Relay: " + Global.PeerMonitor.RelayState.RelayServer + " Disconnected");
                                    break;

                                default:
                                    Console.Out.WriteLine("Relay: " + Global.PeerMonitor.RelayState.RelayServer + " [ " + Global.PeerMonitor.RelayState.State + " ]: " + Global.PeerMonitor.RelayState.Message);
                                    break;
                            }                          
                            List<IPeer> l = m_ps.GetKnownPeers();
                            foreach (IPeer p1 in l)
                            {
                                IPeer m = p1;
                                string location = Global.PeerMonitor.GetLocation(m.Id);
                                bool isRelay = Global.PeerMonitor.IsPeerRelayable(m.Id);
                                Console.Out.Write("\t- Peer: {0} [{1}] ", m.Name, m.Id);
                                // Each known peer then shows where it is reachable: on its
                                // location, with & Relay when also relayable, on Relay alone, or
                                // Not Connected.
                                if (location != null)
                                {
                                    Console.Out.Write("on " + location);
                                    if (isRelay)
                                        Console.Out.Write(" & Relay");
                                }
                                else
                                    if (isRelay)
                                        Console.Out.Write("on Relay");
                                    else
                                        Console.Out.Write("Not Connected");

                                Console.Out.WriteLine();
                            }
                        }
                    }
                    break;
                case "stopnet":
                    try
                    {
                        // Network errors are printed, not thrown, so the console keeps accepting
                        // commands.
                        StopNetworking();
                    }
                    catch (Exception ex)
                    {
                        Console.Out.WriteLine("(!)> stopnet Exception: " + ex);
                    }
                    break;
                case "startnet":
                    try
                    {
                        StartNetworking();
                    }
                    catch (Exception ex)
                    {
                        Console.Out.WriteLine("(!)> startnet Exception: " + ex);
                    }
                    break;
                default:
                    Console.Out.WriteLine("Unknown command: " + p[0]);
                    break;
            }
        }

        #endregion
        
        #region Tool tip - Systray
        /// <summary>
        /// Passing null as sender applies the saved setting to the notifier without toggling it.
        /// </summary>
        public void ShowHideNotif()
        {
            menuShowHideNotif_Click(null, null);
        }

        /// <summary>
        /// Whether notifications are shown (the saved setting, applied to the notifier).
        /// </summary>
        public bool NotificationsEnabled
        {
            get { return NotificationConfigHelper.Get().NotifEnabled; }
            // Saves the value, then applies it through the click handler with a null sender so it
            // is not flipped back.
            set
            {
                NotificationConfigHelper.Get().NotifEnabled = value;
                menuShowHideNotif_Click(null, null);
            }
        }

        /// <summary>
        /// A menu click (non-null sender) flips the saved setting; null-sender calls just reapply
        /// it. The value is then pushed to the notifier under its lock, and turning notifications
        /// off also empties what is on the taskbar. Before InitTaskbarNotifier runs only the
        /// setting changes.
        /// </summary>
        private void menuShowHideNotif_Click(object sender, EventArgs e)
        {
            if (sender != null)
            {
                NotificationConfigHelper.Get().NotifEnabled = !NotificationConfigHelper.Get().NotifEnabled;
            }
            if (m_taskbar_notifier != null)
                lock (m_taskbar_notifier)
                {
                    m_taskbar_notifier.DisplayNotifications = NotificationConfigHelper.Get().NotifEnabled;
                    if (!m_taskbar_notifier.DisplayNotifications)
		            {
			            m_taskbar_notifier.EmptyTaskBar();
		            }
                }
        }

        /// <summary>
        /// Keeps the tray menu closed until startup has finished. After that the show/hide item is
        /// relabelled from the current setting each time the menu opens, and any failure while
        /// doing so cancels the opening.
        /// </summary>
        void systrayContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsStartUp)
            {
                e.Cancel = true;
                return;
            }

            try
            {
                menuShowHideNotif.Text = LocalizedString.Get(NotificationConfigHelper.Get().NotifEnabled ? "Menu.Notifications.Hide" : "Menu.Notifications.Show");
                e.Cancel = false;
            }
            catch (Exception)
            {
                e.Cancel = true;
            }
        }
        #endregion
        
        #region PreEvents
        /// <summary>
        /// Drives the second half of startup. Only the event saying the local peer is now monitored
        /// counts; it is re-posted to the UI thread, and the latch below lets just the first such
        /// call proceed. The sequence verifies the license, checks the time bomb and any pending
        /// server block, then starts networking, search, the remote factory, shell folders,
        /// notification logging and the taskbar notifier, marks the state Ready and may open the
        /// UI. Any failure shows a message and closes the application.
        /// </summary>
        private void PeerMonitor_MonitoringStateChanged(object sender, MonitorStateEventArgs e)
        {
            if ((e.IsMonitored && e.Id == Global.Data.PeerId))
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke((MethodInvoker)
                        delegate { PeerMonitor_MonitoringStateChanged(sender, e); }
                    );
                }
                else
                {
                    // CompareExchange returns the old value: only the call that sees 0 runs the
                    // block, and the latch is never reset, so a failed start is not retried.
                    if (Interlocked.CompareExchange(ref m_srvLoaded, 1, 0) == 0)
                    {
                        bool ended = false;
                        try
                        {
                            // The time bomb needs the peer service and license manager before
                            // VerifyLicense and CheckTimeBomb consult it.
                            TimeBombManager.TimeBomb.Init(m_ps, this.LicenseManager);
                            // A cancelled or failed verification ends startup; the close itself
                            // happens after this if-block.
                            if (!this.VerifyLicense())
                            {
                                ended = true;
                            }
                            else
                            {
                                bool init = false;
                                // Any running timer is dropped and the last date saved;
                                // CheckTimeBomb may start the timer again.
                                StopBombing();

                                // The expiry check runs only when private use is not allowed; a
                                // Close answer ends startup.
                                if (!TimeBombManager.TimeBomb.PrivateAllowed)
                                    init = true;
                                if (init)
                                    ended = CheckTimeBomb() == TimeBombAction.Close;
                                IConfigStorage iCstorage = AConfigStorage.Get();
                                // BLOCK is saved as 1 by UpdateAvailable when the server blocked
                                // this copy. The next start re-checks the server: passing clears
                                // the flag; failing reports the reason, deletes the license file
                                // and ends startup.
                                if (iCstorage.Get("BLOCK") == "1")
                                {
                                    try
                                    {
                                        CheckServerBlock();
                                        iCstorage.Save("BLOCK", "0");
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBoxHelper.Get().ShowError(LocalizedString.Get("PriroroCheck.StartBlock", ex.Message));
                                        //delete license file
                                        try
                                        {
                                            FileHelper.SecureFileDelete(licenseManager.ClientLicense.LicenseFilePath);
                                        }
                                        catch
                                        {
                                        }
                                        ended = true;
                                    }
                                }
                                if (!ended)
                                {
                                    // From here the wait form stays up while networking and
                                    // services start.
                                    WaitFormManager.Visible = true;
                                    StartNetworking();
                                    IPeer local = m_ps.Local;
                                    // The local peer is brought online here, and a synchronization
                                    // is requested when any group is known.
                                    if (local != null && !local.IsOnline)
                                    {
                                        local.Online();
                                        if (Data.Groups.Count > 0)
                                            m_vss.AskForSynchronization();
                                    }
                                    ((ISearchInitializable)SearchClientFactory.Intance).Initialize(Path.Combine(se_folder_path, "index"));
                                    RegisterRemoteFactory();
                                    StartShell();
                                    SearchClientFactory.Intance.Activate(m_ps, m_ds);
                                    UI.NotificationLogger.Init(se_folder_path);
                                    InitTaskbarNotifier();

                                    // Ready is set before notifications are applied and the tray
                                    // switches to the active logo.
                                    Data.State = Global.Data.SEState.Ready;
                                    Interlocked.Exchange(ref lastClick, DateTime.Now.Ticks);
                                    menuShowHideNotif_Click(null, null);
                                    SESystrayIcon.Icon = ImageHelper.GetIcon("image.LogoSE");

                                    // From now on ShowHMI and the tray menu respond.
                                    isStartUp = true;

                                    // Without a local profile, or on first start, the Show Console
                                    // item is clicked so the UI opens at once; otherwise the wait
                                    // form is hidden.
                                    if (m_ps.Local == null || AppConfigManager.IsFirstStart)
                                        menuShowConsole.PerformClick();
                                    else
                                        WaitFormManager.SuspendVisibility();
                                    InitAutomaticUpdate();

                                    // showUI may open the UI a second time here; ShowHMI then only
                                    // brings the existing window forward.
                                    if (showUI)
                                        ShowHMI();
                                }
                            }

                            // All stopping paths above end here; exceptions take the catch below
                            // instead.
                            if (ended)
                                Close();
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Fata error : " + ex);

                            MessageBoxHelper.Get().ShowError(ex.Message);
                            Close();
                        }
                        finally
                        {
                            // Runs on success, stop and failure alike.
                            WaitFormManager.CloseWaitForm();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load handler that runs the first half of startup: the license manager, then
        /// InitPrimaryLayer with wizard, database, configuration and profile. If either step
        /// reports failure startup stops. On success the remote server starts, temporary files are
        /// cleaned on a separate thread, and InitSEComponents starts the services whose monitoring
        /// event continues startup.
        /// </summary>
        private void SESrv_Load(object sender, EventArgs e)
        {
            // A start that stops closes the form once its loading is over (under Mono a form closed
            // during its Load is disposed before Application.Run shows it).
            try
            {
                if (LoadLicense())
                {
                    if (InitPrimaryLayer())
                    {
                        // Started with this form as its container; a failure is only traced.
                        StartRemoteServer(this);

                        // Thread safe / does not interfer with remote dll loading
                        AsyncHelper.LaunchInNewThread(
                            (MethodInvoker)delegate { DeleteTemporaryFiles(); }
                        );
                        InitSEComponents();                        
                    }
                    else
                    {
                        BeginInvoke((MethodInvoker)Close);
                    }
                }
                else
                {
                    BeginInvoke((MethodInvoker)Close);
                }
            }
            catch (Exception ex)
            {
                // The error box itself may fail this early, so its failure falls back to a trace
                // line.
                try
                {                    
                    MessageBoxHelper.Get().ShowError(this.SafeGetHandle(), ex);
                }
                catch
                {
                    Trace.WriteLine(ex.ToString());
                }
                BeginInvoke((MethodInvoker)Close);
            }
        }

        public static WaitHandle ClosingHandler
        {
            get { return m_closing_handler; }
        }

        /// <summary>
        /// Data.State becomes Quitting first: CheckAndUpdateUserTimeBombingState returns at once
        /// from then on, so the direct call below does not prompt. The timer is disposed, the peer
        /// monitor stopped, the tray icon hidden and disposed so none is left behind, the local
        /// peer taken offline, and the notification logger and updater disposed. Exceptions here
        /// are swallowed so cleanup failures do not keep the close from proceeding.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Data.State = Global.Data.SEState.Quitting;
            try
            {
                if (tbTimer != null)
                    tbTimer.Dispose();
                tbTimer = null;
                CheckAndUpdateUserTimeBombingState(null);

                PeerMonitor.Stop();
                if (this.SESystrayIcon != null)
                {
                    this.SESystrayIcon.Visible = false;
                    this.SESystrayIcon.Icon = null;
                    this.SESystrayIcon.Dispose();
                }
                if (m_ps != null)
                {
                    if (m_ps.Local != null)
                        if (m_ps.Local.IsOnline)
                            m_ps.Local.Offline();
                }
                ZalreTix1_1.UI.NotificationLogger.Dispose();
                if (UpdaterHelper.Instance != null)
                    UpdaterHelper.Instance.Dispose();
            }
            catch
            {
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Removes the static TimeChanged handler, then moves the remaining cleanup in
        /// ClosingThread to a thread-pool thread, off the UI thread.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Trace.WriteLine(String.Format(" > {0:HH:mm:ss} > Launch Closing thread", DateTime.Now));
            Microsoft.Win32.SystemEvents.TimeChanged -= new EventHandler(SystemEvents_TimeChanged);
            AsyncHelper.LaunchInThreadPool(
                (MethodInvoker)delegate { ClosingThread(this); }
            );
            base.OnClosed(e);
        }

        /// <summary>
        /// Final shutdown work on a pool thread. It disposes the search client and stops the peer
        /// monitor, each in its own try, then disposes the virtual space service of the given form,
        /// drops all its service references and closes the message processor. Errors are traced,
        /// and the closing event is set afterwards in every case, releasing waiters on
        /// ClosingHandler.
        /// </summary>
        public static void ClosingThread(object me)
        {
            try
            {
                try
                {
                    ((IDisposable)SearchClientFactory.Intance).Dispose();
                }
                catch
                {
                }
                try
                {
                    PeerMonitor.Stop();
                }
                catch { }
                if (me != null && me is SESrv)
                {
                    SESrv srv = (SESrv)me;
                    if (srv.m_vss != null) ((IDisposable)srv.m_vss).Dispose();

                    srv.m_vss = null;
                    srv.m_fs = null;
                    srv.m_ds = null;
                    srv.m_gs = null;
                    srv.m_ps = null;
                }
                MessageProcessorServiceSingleton.Get().Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error in the closing thread: {0}", ex));
            }
            m_closing_handler.Set();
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
        /// Designer-built layout. The tray icon is visible immediately; the form itself is
        /// borderless, minimized, kept out of the taskbar and uses its own background colour as
        /// TransparencyKey, so it has no visible surface. Menu texts are mostly localization keys
        /// that the constructor replaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SESystrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.systrayContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuShowConsole = new System.Windows.Forms.ToolStripMenuItem();
            this.menuShowMonitoring = new System.Windows.Forms.ToolStripMenuItem();
            this.menuReportBug = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFindUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuShowHideNotif = new System.Windows.Forms.ToolStripMenuItem();
            this.menuShowLog = new System.Windows.Forms.ToolStripMenuItem();
            this.menuShowConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuQuit = new System.Windows.Forms.ToolStripMenuItem();
            this.systrayContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // SESystrayIcon
            // 
            this.SESystrayIcon.ContextMenuStrip = this.systrayContextMenu;
            this.SESystrayIcon.Text = "DrareNor";
            this.SESystrayIcon.Visible = true;
            this.SESystrayIcon.BalloonTipClicked += new System.EventHandler(this.SESystrayIcon_BalloonTipClicked);
            this.SESystrayIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SESystrayIcon_MouseUp);
            this.SESystrayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.SESystrayIcon_MouseDoubleClick);
            // 
            // systrayContextMenu
            // 
            this.systrayContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuShowConsole,
            this.menuShowMonitoring,
            this.menuReportBug,
            this.menuFindUpdate,
            this.menuShowHideNotif,
            this.menuShowLog,
            this.menuShowConfiguration,
            this.toolStripSeparator1,
            this.menuQuit});
            this.systrayContextMenu.Name = "systrayContextMenu";
            this.systrayContextMenu.Size = new System.Drawing.Size(200, 186);
            this.systrayContextMenu.Text = "Menu.ShowConsole";
            this.systrayContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.systrayContextMenu_Opening);
            // 
            // menuShowConsole
            // 
            this.menuShowConsole.Name = "menuShowConsole";
            this.menuShowConsole.Size = new System.Drawing.Size(199, 22);
            this.menuShowConsole.Text = "Menu.ShowConsole";
            this.menuShowConsole.Click += new System.EventHandler(this.menuShowConsole_Click);
            // 
            // menuShowMonitoring
            // 
            this.menuShowMonitoring.Name = "menuShowMonitoring";
            this.menuShowMonitoring.Size = new System.Drawing.Size(199, 22);
            this.menuShowMonitoring.Text = "Menu.Monitoring";
            this.menuShowMonitoring.Click += new System.EventHandler(this.menuShowMonitoring_Click);
            // 
            // menuReportBug
            // 
            this.menuReportBug.Name = "menuReportBug";
            this.menuReportBug.Size = new System.Drawing.Size(199, 22);
            this.menuReportBug.Text = "Menu.BugReport";
            this.menuReportBug.Click += new System.EventHandler(this.menuReportBug_Click);
            // 
            // menuFindUpdate
            // 
            this.menuFindUpdate.Name = "menuFindUpdate";
            this.menuFindUpdate.Size = new System.Drawing.Size(199, 22);
            this.menuFindUpdate.Text = "Menu.Update";
            this.menuFindUpdate.Click += new System.EventHandler(this.menuFindUpdate_Click);
            // 
            // menuShowHideNotif
            // 
            this.menuShowHideNotif.Name = "menuShowHideNotif";
            this.menuShowHideNotif.Size = new System.Drawing.Size(199, 22);
            this.menuShowHideNotif.Text = "Menu.Notifications.Hide";
            this.menuShowHideNotif.Click += new System.EventHandler(this.menuShowHideNotif_Click);
            // 
            // menuShowLog
            // 
            this.menuShowLog.Name = "menuShowLog";
            this.menuShowLog.Size = new System.Drawing.Size(199, 22);
            this.menuShowLog.Text = "Log";
            this.menuShowLog.Click += new System.EventHandler(this.menuShowLog_Click);
            // 
            // menuShowConfiguration
            // 
            this.menuShowConfiguration.Name = "menuShowConfiguration";
            this.menuShowConfiguration.Size = new System.Drawing.Size(199, 22);
            this.menuShowConfiguration.Text = "Menu.Configuration";
            this.menuShowConfiguration.Click += new System.EventHandler(this.menuShowConfiguration_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(196, 6);
            // 
            // menuQuit
            // 
            this.menuQuit.Name = "menuQuit";
            this.menuQuit.Size = new System.Drawing.Size(199, 22);
            this.menuQuit.Text = "Menu.Quit";
            this.menuQuit.Click += new System.EventHandler(this.menuQuit_Click);
            // 
            // SESrv
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SESrv";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SESrv";
            this.TransparencyKey = System.Drawing.SystemColors.Control;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.SESrv_Load);
            this.systrayContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.NotifyIcon SESystrayIcon;
        private System.Windows.Forms.ContextMenuStrip systrayContextMenu;
        private System.Windows.Forms.ToolStripMenuItem menuShowConsole;
        private System.Windows.Forms.ToolStripMenuItem menuShowMonitoring;
        private System.Windows.Forms.ToolStripMenuItem menuReportBug;
        private System.Windows.Forms.ToolStripMenuItem menuFindUpdate;
        private System.Windows.Forms.ToolStripMenuItem menuShowLog;
        private System.Windows.Forms.ToolStripMenuItem menuShowConfiguration;
        private System.Windows.Forms.ToolStripMenuItem menuQuit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem menuShowHideNotif;

        // return the actual SESrv Window Handle.
        internal IntPtr SafeGetHandle()
        {
            // From another thread the handle is read on the UI thread through a blocking Invoke,
            // which also creates it there when needed; IntPtr.Zero is only the starting value.
            IntPtr res = IntPtr.Zero;
            if (this.InvokeRequired)
                this.Invoke((MethodInvoker)delegate { res = this.Handle; });
            else
                res = this.Handle;
            return res;
        }

        /// <summary>
        /// The form itself serves as the surface for IFormCreator callers.
        /// </summary>
        public Control Surface { get { return this; } }

        /// <summary>
        /// Creates a Form (MDI, Dialog) and passes optional constructor parameters.
        /// </summary>
        /// <param name="type">Form Type</param>
        /// <param name="args">Optional Constructor Parameters</param>
        /// <returns>Form object</returns>
        public Form CreateForm(Type type, params object[] args)
        {
            Form f = null;
            // The form is constructed on the UI thread so its handle belongs to that thread. A
            // type that is not a Form yields null; when no constructor matches args, Activator
            // throws.
            MethodInvoker dlgt = delegate { f = Activator.CreateInstance(type, args) as Form; };
            
            if (this.InvokeRequired)
                this.Invoke(dlgt);
            else
                dlgt();
            
            if (f != null)
            {
                // Created forms open centred on their owner.
                f.StartPosition = FormStartPosition.CenterParent;
            }
            return (f);
        }

        /// <summary>
        /// Shows the form modelessly with the given owner on the UI thread and starts flashing when
        /// it is a FlashForm; a null form is ignored.
        /// </summary>
        public void ShowForm(IWin32Window owner, Form formToShow)
        {
            if (formToShow != null)
            {
                MethodInvoker disp = delegate
                {
                    formToShow.Show(owner);
                    FlashForm x = formToShow as FlashForm;
                    if (x != null) x.StartFlash();
                };
                if (this.InvokeRequired)
                    this.Invoke(disp);
                else
                    disp();
            }
        }

        /// <summary>
        /// Shows the form modally on the UI thread; callers on other threads block in Invoke until
        /// it closes. A null form returns DialogResult.None.
        /// </summary>
        public DialogResult ShowFormDialog(IWin32Window owner, Form formToShow)
        {
            DialogResult res = DialogResult.None;
            if (formToShow != null)
            {
                MethodInvoker disp = delegate
                {
                    res = formToShow.ShowDialog(owner);
                };
                if (this.InvokeRequired)
                    this.Invoke(disp);
                else
                    disp();
            }
            return res;
        }

        /// <summary>
        /// Returns a new dialog form set to centre on the parent it is later shown with.
        /// </summary>
        public IDialogBoxForm CreateDialog(IWin32Window owner)
        {
            return new UI.Panes.DialogBoxForm() { StartPosition = FormStartPosition.CenterParent };
        }
        #endregion

        /// <summary>
        /// Removes .fresume and .dse files from the top level of the incoming folder; subfolders
        /// are not searched, and a null or missing path returns at once. The extension is compared
        /// exactly, so only these lowercase spellings match.
        /// </summary>
        private static void CleanUpIncomingDirectory(string incomingDirPath)
        {
            if (incomingDirPath == null)
                return;

            if (!Directory.Exists(incomingDirPath))
                return;

            string[] files = Directory.GetFiles(incomingDirPath);
            string filePath, extensionLowerCase;
            foreach (string file in files)
            {
                filePath = file;
                extensionLowerCase = Path.GetExtension(filePath);

                if (extensionLowerCase == ".fresume")
                {
                    FileHelper.SecureFileDelete(filePath);
                }
                else if (extensionLowerCase == ".dse")
                {
                    FileHelper.SecureFileDelete(filePath);
                }
            }
        }

        /// <summary>
        /// First half of service setup, called from SESrv_Load. It sets global data flags, ensures
        /// the history folder, cleans the incoming folder and runs InitVss, which fetches m_ps;
        /// only then are the group, folder and document services fetched and the folder root set.
        /// The virtual space and peer monitor start before the conference manager, the
        /// notifications and temp folders and the event subscriptions.
        /// </summary>
        private void InitSEComponents()
        {
            string htPath = Path.Combine(se_folder_path, HISTORY_DIR_NAME);

            Data.LoopBack = false;
            Data.Sniff = false;
            Data.DebugMode = true;
            Data.SyncGap = 40000;

            if (!Directory.Exists(htPath))
                Directory.CreateDirectory(htPath);

            CleanUpIncomingDirectory(Global.Data.IncomingDirectoryPath);
            InitVss();

            m_gs = GroupServiceSingleton.Get();
            m_fs = FolderServiceSingleton.Get();
            m_fs.RootPath = se_folder_path;
            m_ds = DocumentServiceSingleton.Get();

            m_vss.Start();
            // Monitoring events from the monitor reach PeerMonitor_MonitoringStateChanged, hooked
            // in InitPrimaryLayer, which runs the rest of startup.
            Global.PeerMonitor.Start();
            SEConference.SEConferenceManager.Initialize(m_ps, se_folder_path, this);

            if (!Directory.Exists(Path.Combine(m_fs.RootPath, "notifications")))
                Directory.CreateDirectory(Path.Combine(m_fs.RootPath, "notifications"));
            string tmp_dir = Path.Combine(m_fs.RootPath, "temp");
            if (!Directory.Exists(tmp_dir))
            {
                // Hidden and compressed attributes are applied only when temp is first created.
                DirectoryInfo di = Directory.CreateDirectory(tmp_dir);
                FileHelper.CompressFolder(tmp_dir);
                di.Attributes |= FileAttributes.Hidden;
                di.Attributes |= FileAttributes.Compressed;
            }
            Com.EltaNex.Applications.ConferenceManager.Init(htPath);
            InitSEComponentsEventHandlers();

            Global.PeerMonitor.PeerStateChanged += new EventHandler<PeerStateEventArgs>(PeerMonitor_PeerStateChanged);
            Global.PeerMonitor.TriggeredPeerStateChanged += new EventHandler<PeerStateEventArgs>(PeerMonitor_TriggeredPeerStateChanged);
        }

        /// <summary>
        /// Both are no-ops while m_vss is null, before InitPrimaryLayer sets it or after
        /// ClosingThread clears it.
        /// </summary>
        internal void StopNetworking()
        {
            if (m_vss != null)
            {
                m_vss.StopNetworking();
            }
        }

        internal void StartNetworking()
        {
            if (m_vss != null)
            {
                m_vss.StartNetworking();
            }
        }

        // called by peermonitor.
        // manages transition between two states for an asked peer
        // (online to connected or connected to online)
        void PeerMonitor_TriggeredPeerStateChanged(object sender, PeerStateEventArgs e)
        {
            // Events about the local peer are ignored. When the event carries an online value, a
            // notification is shown on the UI thread whose text follows the loaded peer's IsOnline
            // flag.
            if (m_ps != null)
            {
                IPeer p = m_ps.LoadPeerById(e.PeerId);
                if (p != null)
                {
                    if (p.Id != Data.PeerId)
                    {
                        if (e.IsOnline.HasValue)
                        {
                            MethodInvoker dlgt = delegate
                            {
                                this.Notify("se_info", p.IsOnline ? "Message.user_online" : "Message.user_offline", p.Name);
                            };

                            if (this.InvokeRequired)
                                this.BeginInvoke(dlgt);
                            else
                                dlgt();
                        }
                    }
                }
            }
        }

        // called by peermonitor.
        // simple predicate for peer's connection state
        void PeerMonitor_PeerStateChanged(object sender, PeerStateEventArgs e)
        {
            // Keeps the loaded peer's IsOnline in step with the event for every peer except the
            // local one; this runs on the raising thread without marshalling.
            if (m_ps != null)
            {
                IPeer p = m_ps.LoadPeerById(e.PeerId);
                if (p != null)
                {
                    if (p.Id != Data.PeerId)
                    {
                        if (e.IsOnline.HasValue)
                        {
                            p.IsOnline = e.IsOnline.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes this form to permission, group, peer, folder, document and search-index
        /// events. Almost every handler follows one pattern: re-post itself to the UI thread with
        /// BeginInvoke when needed, rethrow an exception handed over by the service inside its try
        /// so it lands in an error box, and otherwise turn the event into a localized taskbar
        /// notification through Notify.
        /// </summary>
        private void InitSEComponentsEventHandlers()
        {
            PermissionManager.PermissionChanged += new EventHandler<PermissionManager.PermissionChangedArgs>(PermissionManager_PermissionChanged);

            #region GroupService
            m_gs.GroupStateChanged += new GroupStateChangedHandler(m_gs_GroupStateChanged);
            m_gs.GroupDataChanged += new GroupDataChangedHandler(m_gs_GroupDataChanged);
            m_gs.GroupDeleted += new GroupDeletedHandler(m_gs_GroupDeleted);
            m_gs.GroupPeerJoined += new GroupPeerJoinedHandler(m_gs_GroupPeerJoined);
            m_gs.GroupPeerRevoked += new GroupPeerRevokedHandler(m_gs_GroupPeerRevoked);
            m_gs.GroupPeerLeaved += new GroupPeerLeavedHandler(m_gs_GroupPeerLeaved);
            m_gs.GroupPeerUnrevoked += new GroupPeerUnrevokedHandler(m_gs_GroupPeerUnrevoked);
            m_gs.GroupWelcomePeer += new GroupWelcomePeerHandler(m_gs_GroupWelcomePeer);
            m_gs.GroupMessageReceived += new GroupMessageReceivedHandler(m_gs_GroupMessageReceived);
            m_gs.GroupConfMessageReceived += new ConfGroupMessageReceivedHandler(m_gs_GroupConfMessageReceived);
            m_gs.GroupPeerJoinAsked += new GroupPeerActionAskedHandler(m_gs_GroupPeerJoinAsked);
            m_gs.GroupDelegationChanged += m_gs_GroupDelegationChanged;
            #endregion

            #region PeerService
            m_ps.PeerMessageReceived += new PeerMessageReceivedHandler(m_ps_PeerMessageReceived);
            m_ps.PeerAcceptationRequest += new EventHandler<PeerEventArgs>(m_ps_PeerAcceptationRequest);
            m_ps.PeerConfMessageReceived += new ConfMessageReceivedHandler(m_ps_PeerConfMessageReceived);
            m_ps.PeerDataChanged += new EventHandler<PeerEventArgs>(m_ps_PeerDataChanged);
            m_ps.PeerDeleted += new PeerDeletedHandler(m_ps_PeerDeleted);
            m_ps.PeerAcceptationRequestMessage += new EventHandler<PeerEventArgs>(m_ps_PeerAcceptationRequestMessage);
            #endregion

            #region FolderService
            m_fs.FolderCreatedOrModified += new FolderCreatedOrModifiedHandler(m_fs_FolderCreatedOrModified);
            m_fs.FolderDataChanged += new FolderDataChangedHandler(m_fs_FolderDataChanged);
            m_fs.FolderDeleted += new FolderDeletedHandler(m_fs_FolderDeleted);
            m_fs.FolderDestroyed += new FolderDeletedHandler(m_fs_FolderDestroyed);
            m_fs.FolderUndeleted += new FolderUndeletedHandler(m_fs_FolderUndeleted);
            m_fs.FolderFolderMoved += new FolderFolderMovedToHandler(m_fs_FolderFolderMoved);
            #endregion

            #region DocumentService
            m_ds.DocumentCheckedIn += new DocumentCheckedInHandler(m_ds_DocumentCheckedIn);
            m_ds.DocumentCheckedOut += new DocumentCheckedOutHandler(m_ds_DocumentCheckedOut);
            m_ds.DocumentConflictsFound += new DocumentConflictsFoundHandler(m_ds_DocumentConflictsFound);
            m_ds.DocumentCreatedOrModified += new DocumentCreatedOrModifiedHandler(m_ds_DocumentCreatedOrModified);
            m_ds.DocumentDataChanged += new DocumentDataChangedHandler(m_ds_DocumentDataChanged);
            m_ds.DocumentDeleted += new DocumentDeletedHandler(m_ds_DocumentDeleted);
            m_ds.DocumentDestroyed += new DocumentDeletedHandler(m_ds_DocumentDestroyed);
            m_ds.DocumentMoved += new DocumentMovedToHandler(m_ds_DocumentMoved);
            m_ds.DocumentUndeleted += new DocumentUndeletedHandler(m_ds_DocumentUndeleted);
            m_ds.DocumentValidationConflictsFound += new DocumentValidationConflictsFoundHandler(m_ds_DocumentValidationConflictsFound);
            #endregion


            SearchClientFactory.Intance.IndexNotify += new EventHandler<IndexNotifyArgs>(Intance_IndexNotify);
        }

        /// <summary>
        /// Index messages reach the index notification form only when they carry an object.
        /// </summary>
        void Intance_IndexNotify(object sender, IndexNotifyArgs e)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { Intance_IndexNotify(sender, e); }
                );
            else
            {
                try
                {
                    if (e.SeObject != null)
                        IndexNotifyForm.Get().AddMessage(DateTime.Now, e.Message, e.SeObject);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        /// <summary>
        /// A validation event produces a release_validated notification with document name, release
        /// sequence, document version and release author.
        /// </summary>
        private void m_ds_DocumentValidationConflictsFound(Exception e, bool local, IDocument d, IRelease r, IList cl)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentValidationConflictsFound(e, local, d, r, cl); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "release_validated", d.Name, r.Sequence.ToString(), d.Version.ToString(), r.Author.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ds_DocumentUndeleted(Exception e, bool local, IGroup g, IDocument f, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentUndeleted(e, local, g, f, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "doc_undel", f.Name, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ds_DocumentMoved(Exception e, bool local, IGroup g, IFolder from, IFolder parent, IDocument child, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentMoved(e, local, g, from, parent, child, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "doc_moveto", child.Name, parent.Name, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        /// <summary>
        /// Destroyed and deleted documents share the doc_del text.
        /// </summary>
        private void m_ds_DocumentDestroyed(Exception e, bool local, IGroup g, IDocument d, IPeer p)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentDestroyed(e, local, g, d, p); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "doc_del", d.Name, p.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ds_DocumentDeleted(Exception e, bool local, IGroup g, IDocument d, IPeer p)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentDeleted(e, local, g, d, p); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "doc_del", d.Name, p.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ds_DocumentDataChanged(Exception e, bool local, IGroup g, IFolder f, IDocument d, string oldName)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentDataChanged(e, local, g, f, d, oldName); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    // Only renames produce a notification; other data changes pass silently.
                    if (d.Name != oldName)
                        this.Notify("se_info", "doc_name_change", oldName, d.Name, d.Modifier.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ds_DocumentCreatedOrModified(Exception e, bool local, IGroup g, IFolder p, IPeer ac, IDocument d)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentCreatedOrModified(e, local, g, p, ac, d); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "doc_created", d.Name, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ds_DocumentConflictsFound(Exception e, bool local, IDocument d, IRelease r, List<IRelease> cl)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentConflictsFound(e, local, d, r, cl); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    // Conflicts use the alert title instead of the informational one.
                    this.Notify("Title.MessageBox.Alert", "doc_conflit", d.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ds_DocumentCheckedOut(Exception e, bool local, IGroup g, IDocument d, IPeer p, string memo, IRelease release)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ds_DocumentCheckedOut(e, local, g, d, p, memo, release); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "doc_checkout", d.Name, p.Name, memo);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours this handler does not switch threads: Notify runs on the raising
        /// thread under the notifier lock, and error boxes marshal themselves in ShowMessageBox.
        /// </summary>
        private void m_ds_DocumentCheckedIn(Exception e, bool local, IDocument d, IPeer p, IRelease r, string comment, Guid prevReleaseId)
        {
            try
            {
                if (e != null) throw e;
                this.Notify("se_info", "doc_checkin", d.Name, p.Name, comment);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private void PermissionManager_PermissionChanged(object sender, PermissionManager.PermissionChangedArgs e)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { this.PermissionManager_PermissionChanged(sender, e); }
                );
            else
            {
                try
                {
                    string[] lbl = new string[2];
                    if (e.Object is IFolder)
                    {
                        lbl[0] = LocalizedString.Get("Message_Some");
                        lbl[1] = ((ISEObject)e.Object).Name;
                    }
                    else if (e.Object is IGroup)
                    {
                        lbl[0] = LocalizedString.Get("Message_Some");
                        lbl[1] = ((ISEObject)e.Object).Name;
                    }
                    else if (e.Object is IDocument)
                    {
                        lbl[0] = LocalizedString.Get("Message_Some");
                        lbl[1] = ((ISEObject)e.Object).Name;
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }

        }
       
        private void m_ps_PeerDeleted(Exception e, bool local, IPeer p, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ps_PeerDeleted(e, local, p, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    // Peers carrying the InitializeFriend characteristic get the
                    // Message.User.RefuseRemote text; others get user_deleted.
                    if ((p.Characteristics & Characteristics.InitializeFriend) == Characteristics.InitializeFriend)
                    {
                        this.Notify("se_info", "Message.User.RefuseRemote", p.Name);
                    }
                    else
                    {
                        this.Notify("se_info", "Message.user_deleted", p.Name);
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ps_PeerDataChanged(object sender, PeerEventArgs pe)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ps_PeerDataChanged(sender, pe); }
                );
            else
            {
                try
                {
                    if (pe.Exception != null)
                        throw pe.Exception;

                    // A local change to the own profile, or any local change before a local peer
                    // exists, reads as profile_created; everything else as user_modif with the
                    // peer's name.
                    if (pe.Local && (m_ps.Local == null || pe.Peer.Equals(m_ps.Local)))
                        Notify("se_info", "profile_created");
                    else
                        Notify("se_info", "user_modif", pe.Peer.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }




        private static void m_ps_PeerConfMessageReceived(Exception e, bool local, IInstantMessage im)
        {

        }
        private void m_ps_PeerAcceptationRequestMessage(object sender, PeerEventArgs e)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ps_PeerAcceptationRequestMessage(sender, e); }
                );
            else
            {
                try
                {
                    // Tag is taken as a string and stays null for other types; the stored peer is
                    // preferred over the event's copy when one is found.
                    string guid = e.Tag as string;
                    if (e.Peer != null)
                    {
                        IPeer loadedPeer = m_ps.LoadPeerById(e.Peer.Id);
                        if (loadedPeer == null)
                            loadedPeer = e.Peer;
                        AcceptationRequestForm arf = AcceptationRequestForm.Get(loadedPeer, guid);
                        arf.Show();
                        arf.StartFlash();
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ps_PeerAcceptationRequest(object sender, PeerEventArgs pe)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ps_PeerAcceptationRequest(sender, pe); }
                );
            else
            {
                try
                {
                    if (pe.Exception != null)
                        throw pe.Exception;

                    // Only the AskForAcceptation and RefuseAccept characteristics are acted on; a
                    // peer carrying both takes the first branch.
                    if ((pe.Peer.Characteristics & Characteristics.AskForAcceptation) == Characteristics.AskForAcceptation)
                        Notify("se_info", "Message.UserAcceptRequest", pe.Peer.Name);
                    else if ((pe.Peer.Characteristics & Characteristics.RefuseAccept) == Characteristics.RefuseAccept)
                    {
                        m_vss.AskForSynchronization(); // treat this message as sync restter;
                        // we might receive a valid part of messages
                        Global.PeerMonitor.MessageSentTo(pe.Peer.Id, Guid.Empty);
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_ps_PeerMessageReceived(Exception e, bool local, IInstantMessage im)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_ps_PeerMessageReceived(e, local, im); }
                );
            else
            {
                try
                {
                    Assert.IsValid(im);
                    if (e != null)
                        throw e;
                    // Direct messages are shown through the user logic with no owner window.
                    UILogic.UILogicSingleton.GetUserLogic().ShowMessage(im, IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_fs_FolderFolderMoved(Exception e, bool local, IGroup g, IFolder from, IFolder to, IFolder child, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_fs_FolderFolderMoved(e, local, g, from, to, child, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    // The asserted values feed the notification text below.
                    Assert.IsValid(g);
                    Assert.IsValid(to);
                    Assert.IsValid(child);
                    Assert.IsValid(ac);
                    this.Notify("se_info", "folder_moveto", child.Name, to.Name, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_fs_FolderUndeleted(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_fs_FolderUndeleted(e, local, g, f, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    Assert.IsValid(g);
                    Assert.IsValid(f);
                    Assert.IsValid(ac);
                    this.Notify("se_info", "folder_undel", f.Name, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_fs_FolderDestroyed(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_fs_FolderDestroyed(e, local, g, f, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    Assert.IsValid(g);
                    Assert.IsValid(f);
                    Assert.IsValid(ac);
                    this.Notify("se_info", "folder_del", f.Name, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_fs_FolderDeleted(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_fs_FolderDeleted(e, local, g, f, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    Assert.IsValid(g);
                    Assert.IsValid(f);
                    Assert.IsValid(ac);
                    this.Notify("se_info", "folder_del", f.Name, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_fs_FolderDataChanged(Exception e, bool local, IGroup g, IFolder f, string oldName)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_fs_FolderDataChanged(e, local, g, f, oldName); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    Assert.IsValid(g);
                    Assert.IsValid(f);
                    if (f.Name != oldName)
                        this.Notify("se_info", "folder_name_modif", oldName, f.Name, f.Modifier.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_fs_FolderCreatedOrModified(Exception e, bool local, IGroup g, IFolder parent, IPeer ac, IFolder f)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_fs_FolderCreatedOrModified(e, local, g, parent, ac, f); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    // Folders without a parent raise no notification; the text names the folder's
                    // author rather than the ac argument.
                    if (parent != null)
                    {
                        this.Notify("se_info", "folder_created", f.Name, f.Author.Name);
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private static void m_gs_GroupConfMessageReceived(Exception e, bool local, IInstantMessage im)
        {
        }
        private void m_gs_GroupMessageReceived(Exception e, bool local, IInstantMessage im)
        {
            if (this.InvokeRequired)
                this.BeginInvoke( (MethodInvoker)
                    delegate { m_gs_GroupMessageReceived(e, local, im); }
                );
            else
            {
                try
                {
                    Assert.IsValid(im);
                    if (e != null)
                        throw e;

                    // Group messages are shown through the group logic with this form's handle as
                    // owner; by this point the code already runs on the UI thread.
                    MethodInvoker disp = 
                        delegate 
                        {
                            UILogic.UILogicSingleton.GetGroupLogic().ShowMessage(im, Handle);
                        };

                    if (this.InvokeRequired)
                        this.BeginInvoke(disp );
                    else
                        disp();
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }

            }
        }

        private void m_gs_GroupDelegationChanged(object sender, GroupDelegationEventArgs gdea)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupDelegationChanged(sender, gdea); }
                );
            else
            {
                try
                {
                    if (gdea.ExceptionThrown != null)
                        throw gdea.ExceptionThrown;

                    // Events without a group or delegation are ignored. An added delegation for
                    // the local peer opens an alert box, one for another peer becomes a
                    // notification, and any other change type notifies the removal with its start
                    // time. Times are converted to local time before formatting.
                    if (gdea.Group == null || gdea.Delegation == null)
                        return;

                    if (gdea.TypeOfChange == ChangeType.Added)
                    {
                        if (gdea.Peer == null)
                            return;
                        if (gdea.Peer.Equals(m_ps.Local))
                        {
                            IMessageBoxHelper msgBox = MessageBoxHelper.Get();
                            msgBox.ShowAlert(
                                LocalizedString.Get("new_delegation",
                                    gdea.Group.Name,
                                    gdea.Peer.Name,
                                    gdea.Delegation.Begin.ToLocalTime(),
                                    gdea.Delegation.End.ToLocalTime(),
                                    gdea.Delegation.Comment));
                        }
                        else
                        {
                            Notify("se_info", "new_delegation", 
                                gdea.Group.Name, 
                                gdea.Peer.Name, 
                                gdea.Delegation.Begin.ToLocalTime(),
                                gdea.Delegation.End.ToLocalTime(),
                                gdea.Delegation.Comment);
                        }
                    }
                    else
                    {
                        Notify("se_info", "del_delegation", 
                            gdea.Group.Name, 
                            gdea.Delegation.Begin.ToLocalTime());
                    }
                }

                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }

            }
        }

        private void m_gs_GroupWelcomePeer(Exception e, bool local, IGroup g, List<IPeer> l)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupWelcomePeer(e, local, g, l); }
                );
            else
            {
                try
                {
                    if (e != null)
                        throw new Exception("SEGroupWelcomePeer", e);
                    // Nothing happens for groups the local peer cannot access. Otherwise the
                    // group's folder under the localized files folder is created if needed and the
                    // peer names are joined with commas: peers A, B and C give "A, B, C".
                    if (!g.AccessGranted)
                        return;
                    string groupDir = Path.Combine(Path.Combine(m_fs.RootPath, LocalizedString.Get("files_node")), g.Name);
                    if (!Directory.Exists(groupDir))
                        Directory.CreateDirectory(groupDir);
                    bool first = true;
                    StringBuilder sb = new StringBuilder();
                    foreach (IPeer pRev in l)
                    {
                        if (first)
                        {
                            sb.Append(pRev.Name);
                            first = false;
                        }
                        else
                            sb.AppendFormat(", {0}", pRev.Name);
                    }
                    this.Notify("se_info", "welcome_2_group", g.Name, sb.ToString());
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_gs_GroupPeerUnrevoked(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupPeerUnrevoked(e, local, g, p, ac, m); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "peer_unrevoked", p.Name, g.Name, ac.Name, m);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_gs_GroupPeerLeaved(Exception e, bool local, IGroup g, IPeer p, string m)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupPeerLeaved(e, local, g, p, m); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "peer_left_normal", p.Name, g.Name, m);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_gs_GroupPeerRevoked(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupPeerRevoked(e, local, g, p, ac, m); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "peer_revoked", p.Name, g.Name, ac.Name, m);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

		private void m_gs_GroupPeerJoined(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate 
                    {
                        m_gs_GroupPeerJoined(e, local, g, p, ac, m); 
                    }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "group_join", p.Name, g.Name, m, ac.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }      

            }
        }

        private void m_gs_GroupPeerJoinAsked(Exception e, bool local, Guid reqId, IGroup g, IPeer p, GroupAction a, string m)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupPeerJoinAsked(e, local, reqId, g, p, a, m); }
                );
            else
            {
                try
                {                    
                    if (e != null)
                        throw e;

                    string s;
                    // Join requests are passed to AddMessageToConf. Accepted or refused joins and
                    // leaves about another peer are replayed into that conference with its buttons
                    // disabled, since the decision is already made; those about the local peer are
                    // skipped. Leave requests open a conference only in moderated groups.
                    switch (a)
                    {
                        case GroupAction.Join:
                            s = LocalizedString.Get("group_join_asked", p.Name, g.Name, m);
                            AddMessageToConf(reqId, ConferenceType.JoinAsked, p, g, s);
                            break;
                        case GroupAction.JoinAccepted:
                            if (!m_ps.Local.Equals(p))
                            {
                                AddMessageToConf(reqId, ConferenceType.JoinAsked, p, g, m);
                                ConferenceManager.Get().DisableConfButtons(reqId);
                            }
                            break;
                        case GroupAction.JoinRefused:
                            if (!m_ps.Local.Equals(p))
                            {
                                AddMessageToConf(reqId, ConferenceType.JoinAsked, p, g, m);
                                ConferenceManager.Get().DisableConfButtons(reqId);
                            }
                            break;
                        case GroupAction.Leave:
                            if (g.HasModerator)
                            {
                                s = LocalizedString.Get("group_leave_asked", p.Name, g.Name, m);
                                AddMessageToConf(reqId, ConferenceType.LeaveAsked, p, g, s);
                            }
                            break;
                        case GroupAction.LeaveAccepted:
                            if (!m_ps.Local.Equals(p))
                            {
                                AddMessageToConf(reqId, ConferenceType.LeaveAsked, p, g, m);
                                ConferenceManager.Get().DisableConfButtons(reqId);
                            }
                            break;
                        case GroupAction.LeaveRefused:
                            if (!m_ps.Local.Equals(p))
                            {
                                AddMessageToConf(reqId, ConferenceType.LeaveAsked, p, g, m);
                                ConferenceManager.Get().DisableConfButtons(reqId);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_gs_GroupDeleted(Exception e, bool local, IGroup g, IPeer ac)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupDeleted(e, local, g, ac); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    this.Notify("se_info", "group_del", g.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_gs_GroupDataChanged(Exception e, bool local, IGroup g, string oldName)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupDataChanged(e, local, g, oldName); }
                );
            else
            {
                try
                {
                    if (e != null) throw e;
                    // A null group is only traced, with the old name for reference.
                    if (g == null)
                    {
                        Trace.WriteLine("!!! Invalid gdchgd: " + oldName);
                        return;
                    }
                    if (g.Name != oldName)
                    {
                        this.Notify("se_info", "group_name_modif", oldName, g.Name);
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }

        private void m_gs_GroupStateChanged(Exception e, bool local, IGroup g, Com.EltaNex.Common.GroupService.GroupState state, object objState)
        {
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)
                    delegate { m_gs_GroupStateChanged(e, local, g, state, objState); }
                );
            else
            {
                try
                {
                    if (e != null) throw new Exception("SEGroupStateChanged", e);
                    // Only the Created state produces a notification.
                    if (state == Com.EltaNex.Common.GroupService.GroupState.Created)
                        this.Notify("se_info", "group_created", g.Name);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(ex);
                }
            }
        }
        #endregion

        #region Automatic Update
        /// <summary>
        /// Setting keys naming an optional assembly and type that supply the update mechanism.
        /// </summary>
        const string UPDATER_ASSEMBLY = "updaterAssembly";
        const string UPDATER_TYPE = "updaterType";

        /// <summary>
        /// Registers the configured update provider when both settings are present, loading the
        /// type by name and throwing if it is absent, then subscribes UpdateAvailable and starts a
        /// scan. Any failure is traced and leaves the application without automatic update checks.
        /// </summary>
        private void InitAutomaticUpdate()
        {
            try
            {
                UpdaterHelper updateHelper = UpdaterHelper.Instance;

                //register update mecanism provider (if exists)
                string providerAssembly = AppConfigManager.GetSetting(UPDATER_ASSEMBLY);
                string providerType = AppConfigManager.GetSetting(UPDATER_TYPE);
                if (!string.IsNullOrEmpty(providerAssembly) && !string.IsNullOrEmpty(providerType))
                    updateHelper.RegisterUpdaterClass(Assembly.Load(providerAssembly).GetType(providerType, true));

                // launch an event when finding a new version.
                updateHelper.UpdateAvailable += UpdateAvailable;

                // go scan for a new version.
                updateHelper.LaunchScanUpdate();

                //Debug
                Debug.WriteLine(string.Format(" >> Updater: current={0}", updateHelper.CurrentVersion));

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Unable to load the updater. reason : {0}", ex));
            }
        }
        
        /// <summary>
        /// Runs when the scan finds a newer version. The server block is checked first; only if it
        /// passes is the update flag set, the tray logo swapped while an icon is still set, and the
        /// balloon shown. A check exception that asks to be shown reports its message and closes
        /// the application on the UI thread; a block exception also saves BLOCK as 1 for the next
        /// start and deletes the license file. Other check failures and web errors are only traced;
        /// any other exception is shown.
        /// </summary>
        private void UpdateAvailable(object sender, EventArgs e)
        {
            try
            {
                CheckServerBlock();
                this.m_updateAvailable = true;

                string image = "image.LogoSE_update";
                if (this.SESystrayIcon != null)
                {
                    if (this.SESystrayIcon.Icon != null)
                        this.SESystrayIcon.Icon = ImageHelper.GetIcon(image);

                    this.ShowUpdateBalloon();
                }
                Trace.WriteLine("UpdateAvailable"); 
            }
            catch (ZalreTixCheckException ex)
            {
                if (ex.ShowError)
                {
                    if (ex is ZalreTixBlockException)
                    {
                        // block the user
                        AConfigStorage.Get().Save("BLOCK", "1");

                        try
                        {
                            FileHelper.SecureFileDelete(licenseManager.ClientLicense.LicenseFilePath);
                        }
                        catch
                        {
                        }
                    }
                    MessageBoxHelper.Get().ShowError(ex.Message);
                    MethodInvoker dlgt = delegate { Close(); };
                    if (this.InvokeRequired)
                        this.Invoke(dlgt);
                    else
                        dlgt();
                }
                else
                    System.Diagnostics.Trace.WriteLine(string.Concat("!EDCE> ", ex));
            }
            catch (System.Net.WebException wex)
            {
                System.Diagnostics.Trace.WriteLine(wex.ToString());
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private void ShowUpdateBalloon()
        {
            // Five-second balloon announcing the update; clicking it runs LaunchUpdate.
            this.SESystrayIcon.ShowBalloonTip(5000,
                LocalizedString.Get("Message.UpdateAvailable"),
                LocalizedString.Get("Message.ClickHere"), ToolTipIcon.Info);
        }
        #endregion

        #region SEComponents
        /// <summary>
        /// Asks the server-block checker for this license manager to check; a failure comes back as
        /// an exception for UpdateAvailable or the startup sequence to handle.
        /// </summary>
        private void CheckServerBlock()
        {
            ServerBlockChecker sbm = ServerBlockChecker.Get(LicenseManager);
            sbm.Check();
        }


        /// <summary>
        /// Creates temp\shell and temp\shellEx under the data path and publishes them in Data.
        /// Data.SEPath is set at the end of InitPrimaryLayer, and this runs later, during the
        /// startup sequence.
        /// </summary>
        private static void StartShell()
        {
            string tempEngineDir = Path.Combine(Path.Combine(Data.SEPath, "temp"), "shell");
            if (!Directory.Exists(tempEngineDir))
                Directory.CreateDirectory(tempEngineDir);

            string tempEngineDirEx = Path.Combine(Path.Combine(Data.SEPath, "temp"), "shellEx");
            if (!Directory.Exists(tempEngineDirEx))
                Directory.CreateDirectory(tempEngineDirEx);

            Data.ShellTempDirectory = tempEngineDir;
            Data.ShellExTempDirectory = tempEngineDirEx;
        }

        /// <summary>
        /// Registers the remote factory if the remote server exists; errors are only traced.
        /// </summary>
        static private void RegisterRemoteFactory()
        {
            try
            {
                if (m_rs != null)
                    m_rs.RegisterRemoteFactory();
            }
            catch (Exception ex)
            {
                Trace.Write("[Remote Server] Remote server start failed : {0}", ex.ToString());
            }
        }
        static void StartRemoteServer(Control container)
        {
            try
            {
                m_rs = new RemoteServer();
                m_rs.Start(container);
            }
            catch (Exception ex)
            {
                Trace.Write("[Remote Server] Remote server start failed : {0}", ex.ToString());
            }
        }
        #endregion

        #region Activation Layer

        /// <summary>
        /// One-shot timer driving the time-bomb check; a period of -1 disables repeats, and
        /// CheckAndUpdateUserTimeBombingState re-arms it with NextDelay after each run.
        /// </summary>
        private System.Threading.Timer tbTimer;
        /// <summary>
        /// 1 after StopBombing, 0 after StartBombing; clock changes are ignored while it is 1.
        /// </summary>
        private int m_bombingstopped = 0;
        /// <summary>
        /// Re-entrancy latch for SystemEvents_TimeChanged so overlapping clock changes run a single
        /// check.
        /// </summary>
        private int m_system_evts = 0;

        public bool IsLicensed
        {
            get { return this.isLicensed; }
        }

        /// <summary>
        /// Registered licenses are never deferred; Evaluation and ServerError licenses always are;
        /// any other type reports the stored flag. Example: a NoLicenseServer license with the flag
        /// set returns true, while a Registered one with the flag set returns false.
        /// </summary>
        public bool IsDeferred
        {
            get
            {
                bool res = (this.LicenseManager.LicenseType != AppLicenseLib.ApplicationLicenseType.Registered) &&
                    ((this.LicenseManager.LicenseType == AppLicenseLib.ApplicationLicenseType.Evaluation) ||
                    (this.LicenseManager.LicenseType == AppLicenseLib.ApplicationLicenseType.ServerError) ||
                    this.isDeferred);
                return res;
            }

            set
            {
                this.isDeferred = value;
            }
        }

        public bool IsInPostInstall 
        {
            get 
            {
                return this.isInPostInstall;
            }
            set 
            {
                this.isInPostInstall = value;
            } 
        }


        /// <summary>
        /// Creates the license manager. It replaces the component container, prepares a
        /// machine-license object whose file lives in a fixed subfolder of the common application
        /// data folder (created if missing), records that path in Global.Data.LicensePath and
        /// subscribes the post-install handler before any verification runs.
        /// </summary>
        bool LoadLicense()
        {
            components = new System.ComponentModel.Container();

            Desaware.MachineLicense20.ClientLicense lic =
                new Desaware.MachineLicense20.ClientLicense();

            lic.ResourceName = "ZalreTix";

            string clientDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor");
            if (!Directory.Exists(clientDirectory))
                Directory.CreateDirectory(clientDirectory);
            Global.Data.LicensePath = Path.Combine(clientDirectory, "ZalreTix.dlsc");
            lic.LicenseFilePath = Global.Data.LicensePath;

            licenseManager = AppLicenseLib.BaseLicenseManager.CreateLicenseManager(true, new CodeEntryCollector(), lic);

            this.licenseManager.PostInstallOrVerify += new EventHandler<AppLicenseLib.PostInstallOrVerifyArgs>(licenseManager_PostInstallOrVerify);

            return true;
        }


        /// <summary>
        /// Runs the license manager's verification, which may show its own UI and is given a
        /// callback that stops networking. Cancel shows a must-register error and returns false; a
        /// machine-license exception shows its message and returns false; other exceptions reach
        /// the startup catch. Success re-enables the wait form.
        /// </summary>
        bool VerifyLicense()
        {
            try
            {
                if (LicenseManager.DoVerify(this, delegate { StopNetworking(); }) == DialogResult.Cancel)
                {
                    MessageBoxHelper.Get().ShowError("License.must_register_application");
                    return false;
                }
                WaitFormManager.ResumeVisibility();
                return true;
            }
            catch (Desaware.MachineLicense20.MachineLicenseException mle)
            {
                MessageBoxHelper.Get().ShowError(mle.Message);
                return false;
            }
        }

        /// <summary>
        /// Reacts to installation or verification results. It works under a lock on the license
        /// manager with IsInPostInstall set, and returns early while a time-bomb transaction is
        /// open. It recomputes IsDeferred, picks an outcome by result and license type and prepares
        /// a dialog, which runs on the UI thread unless the form is already disposed.
        /// </summary>
        void licenseManager_PostInstallOrVerify(object sender, AppLicenseLib.PostInstallOrVerifyArgs e)
        {
            try
            {
                lock (this.LicenseManager)
                {
                    this.IsInPostInstall = true;

                    if (TimeBombManager.TimeBomb.IsInTransaction)
                        return;

                    WaitFormManager.SuspendVisibility();

                    LicenseMessageForm frm = new LicenseMessageForm();
                    string msgKey = null;
                    AppLicenseLib.ApplicationLicenseType licType = licenseManager.LicenseType;
                    // Deferred means the install reported Deferred or NoServer, or the install
                    // itself was deferred.
                    this.IsDeferred = e.InstallResults == Desaware.MachineLicense20.InstallErrorResults.Deferred ||
                                e.DeferredInstall ||
                                e.InstallResults == Desaware.MachineLicense20.InstallErrorResults.NoServer;

                    MethodInvoker dlgtClosed = null;

                    // Relies on the order of the result values: ServerBlocked and everything after
                    // it are fatal. The message key is License. plus the result name, with Server
                    // appended for ServerBlocked, giving License.ServerBlockedServer. The license
                    // file is deleted, licensing and deferral cleared, the timer stopped, and the
                    // dialog then closes the application.
                    if (e.InstallResults >= Desaware.MachineLicense20.InstallErrorResults.ServerBlocked)
                    {
                        msgKey = "License." + e.InstallResults.ToString();
                        if (e.InstallResults == Desaware.MachineLicense20.InstallErrorResults.ServerBlocked)
                            msgKey = msgKey + "Server";

                        FileHelper.SecureFileDelete(licenseManager.ClientLicense.LicenseFilePath);
                        IsDeferred = false;
                        this.isLicensed = false;

                        StopBombing();

                        dlgtClosed = delegate
                            {
                                WaitFormManager.CloseWaitForm();
                                frm.Message = LocalizedString.Get(msgKey);
                                frm.LicenseIcon = SystemIcons.Error;
                                frm.ShowDialog(this);
                                this.Close();
                            };
                    }
                    else if (licType == AppLicenseLib.ApplicationLicenseType.Registered ||
                        licType == AppLicenseLib.ApplicationLicenseType.NoLicenseServer)
                    {

                        // Without a license server, Deferred or NoServer results use
                        // License.DeferServerError and other results License. plus the result
                        // name; a registered license uses License. plus the result name and starts
                        // networking.
                        if (licType == AppLicenseLib.ApplicationLicenseType.NoLicenseServer)
                        {
                            if (e.InstallResults == Desaware.MachineLicense20.InstallErrorResults.Deferred ||
                                e.InstallResults == Desaware.MachineLicense20.InstallErrorResults.NoServer)
                                msgKey = "License.DeferServerError";
                            else
                            {
                                msgKey = "License." + e.InstallResults;
                            }
                        }
                        else if (licType == AppLicenseLib.ApplicationLicenseType.Registered)
                        {
                            msgKey = "License." + e.InstallResults;
                            this.StartNetworking();
                        }

                        // A final license stops the timer and records the installation time once.
                        // A deferred one starts the timer, unless it has already expired, in which
                        // case no message is shown.
                        if (!IsDeferred)
                        {
                            StopBombing();
                            if (!TimeBombManager.TimeBomb.RegitryConfigExist)
                                TimeBombManager.TimeBomb.SaveInstallationTime();
                        }
                        else
                        {
                            if (TimeBombManager.TimeBomb.HasExpired)
                                msgKey = string.Empty;
                            else
                                StartBombing();
                        }

                        if (!string.IsNullOrEmpty(msgKey))
                        {
                            if (this.IsDeferred)
                            {
                                // The deferred text is filled with the remaining days, falling
                                // back to MaxDays when DaysRemaining throws; with 12 days
                                // remaining the template's slot receives 12.
                                int deferred = TimeBombManager.TimeBomb.MaxDays;
                                try
                                {
                                    deferred = TimeBombManager.TimeBomb.DaysRemaining;
                                }
                                catch
                                {
                                }
                                msgKey = LocalizedString.Get(msgKey, deferred);
                            }
                            else
                                msgKey = LocalizedString.Get(msgKey);

                            dlgtClosed = delegate
                                {
                                    frm.Message = msgKey;
                                    frm.LicenseIcon = SystemIcons.Information;
                                    frm.ShowDialog(this);
                                };
                        }
                    }
                    else if (licType == AppLicenseLib.ApplicationLicenseType.Evaluation)
                    {
                        // Evaluation: an invalid or expired version deletes the license and closes
                        // after an error dialog; one close to expiry shows the remaining days. Any
                        // other state shows nothing, and the state is reset to Unset in every
                        // case.
                        switch (TimeBombManager.TimeBomb.State)
                        {
                            case TimeBombState.InvalidateState:
                            case TimeBombState.VersionExpired:
                                dlgtClosed = delegate()
                                    {
                                        this.StopBombing();
                                        FileHelper.SecureFileDelete(this.licenseManager.ClientLicense.LicenseFilePath);

                                        frm.Message = LocalizedString.Get("License.ActivateClose");
                                        frm.LicenseIcon = SystemIcons.Error;
                                        frm.ShowDialog(this);
                                        this.Close();
                                    };
                                break;

                            case TimeBombState.VersionExpiresIn:
                                dlgtClosed = delegate()
                                    {
                                        frm.Message = LocalizedString.Get("License.NoLicenseServer", TimeBombManager.TimeBomb.DaysRemaining);
                                        frm.LicenseIcon = SystemIcons.Information;
                                        frm.ShowDialog(this);

                                    };
                                break;
                        }

                        TimeBombManager.TimeBomb.State = TimeBombState.Unset;
                    }

                    if (dlgtClosed != null)
                    {
                        // A disposed form skips the dialog; otherwise it is shown while the lock
                        // is still held.
                        if (!this.IsDisposed)
                        {
                            if (this.InvokeRequired)
                                this.Invoke(dlgtClosed);
                            else
                                dlgtClosed();
                        }
                    }
                }
            }
            finally
            {
                this.IsInPostInstall = false;
            }
        }

        /// <summary>
        /// Creates the timer only if none exists, first firing after ActivateDelay with no period;
        /// calling it again only clears the stop flag.
        /// </summary>
        void StartBombing()
        {
            if (tbTimer == null)
            {
                tbTimer = new System.Threading.Timer(
                    CheckAndUpdateUserTimeBombingState, "Tb", TimeBombManager.TimeBomb.ActivateDelay, -1);
            }
            m_bombingstopped = 0;
        }

        /// <summary>
        /// Raises the stop flag first so clock changes are ignored, then disposes the timer and
        /// saves the last check date.
        /// </summary>
        public void StopBombing()
        {
            m_bombingstopped = 1;
            if (tbTimer != null)
            {
                tbTimer.Dispose();
                tbTimer = null;
            }
            TimeBombManager.TimeBomb.SaveLastDate();
        }

        /// <summary>
        /// Periodic license-time check. Timer runs pass the state "Tb"; direct calls pass null and
        /// are not re-armed. Nothing happens while quitting or before the peer service and a local
        /// peer id exist. With no saved last date the date is saved and installation deferred.
        /// Otherwise an invalid state or expired version prompts and any answer but Ok closes the
        /// application; a version expiring soon prompts and defers on anything but Ok; a version
        /// not near expiry just defers.
        /// </summary>
        internal void CheckAndUpdateUserTimeBombingState(object state)
        {
            bool end = false;
            try
            {
                if (Data.State == Global.Data.SEState.Quitting)
                    return;

                if (m_ps != null && Data.PeerId != Guid.Empty)
                {
                    DateTime? lastDate = TimeBombManager.TimeBomb.GetLastDate();
                    if (lastDate == null)
                    {
                        TimeBombManager.TimeBomb.SaveLastDate();
                        TimeBombManager.DeferInstall();
                    }
                    else
                    {
                        if (Data.State != Global.Data.SEState.Quitting)
                        {
                            if (TimeBombManager.TimeBomb.HasInvalidState)
                            {
                                if (TimeBombManager.TimeBomb.InvalidState(this.SafeGetHandle()) != (TimeBombButton.Ok))
                                    end = true;
                            }
                            else if (TimeBombManager.TimeBomb.HasExpired)
                            {
                                if (TimeBombManager.TimeBomb.VersionExpired(this.SafeGetHandle()) != (TimeBombButton.Ok))
                                    end = true;
                            }
                            else
                            {
                                int days;
                                if (TimeBombManager.TimeBomb.IsVersionExpiresIn(out days, TimeBombManager.TimeBomb.ExpirationsDays))
                                {
                                    if (TimeBombManager.TimeBomb.VersionExpiresIn(this.SafeGetHandle(), days) != (TimeBombButton.Ok))
                                        TimeBombManager.DeferInstall();
                                }
                                else
                                    TimeBombManager.DeferInstall();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Console.Out.WriteLine(ex);
            }
            finally
            {
                // do not reschedule after Timer.Dispose
                if (state != null && tbTimer != null)
                {
                    // Runs even after the early return above, as long as the timer still exists.
                    tbTimer.Change(TimeBombManager.TimeBomb.NextDelay, -1);
                }
            }
            if (end)
            {
                // Timer runs arrive on a pool thread, so the close is posted to the UI thread.
                if (this.InvokeRequired)
                    this.BeginInvoke((MethodInvoker)Close);
                else
                    Close();
            }
        }

        /// <summary>
        /// Re-checks the time bomb after a clock change unless StopBombing has run. The latch makes
        /// concurrent clock changes run one check; a Close result closes the application on the UI
        /// thread before the latch is released.
        /// </summary>
        void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            if (m_bombingstopped == 0)
            {
                if (Interlocked.CompareExchange(ref m_system_evts, 1, 0) == 0)
                {
                    bool end = this.CheckTimeBomb() == TimeBombAction.Close;
                    if (end)
                    {
                        MethodInvoker dlgt = delegate { Close(); };
                        if (this.InvokeRequired)
                            this.Invoke(dlgt);
                        else
                            dlgt();
                    }
                    Interlocked.Exchange(ref m_system_evts, 0);
                }
            }
        }

        /// <summary>
        /// Checks the license time and returns whether to close. An invalid state or an expired
        /// version stops networking and prompts, closing on any answer but Ok; expiry also saves
        /// the last date. Otherwise the last date is saved, the state set to VersionExpiresIn, and
        /// within ExpirationsDays a prompt shows the remaining days, closing only on an explicit
        /// Close; any result other than Close restarts the timer.
        /// </summary>
        TimeBombAction CheckTimeBomb()
        {
            TimeBombAction res = TimeBombAction.Continue;

            if (TimeBombManager.TimeBomb.HasInvalidState)
            {
                StopNetworking();
                if (TimeBombManager.TimeBomb.InvalidState(this.SafeGetHandle()) != (TimeBombButton.Ok))
                    res = TimeBombAction.Close;
            }
            else if (TimeBombManager.TimeBomb.HasExpired)
            {
                StopNetworking();

                TimeBombManager.TimeBomb.SaveLastDate();

                if (TimeBombManager.TimeBomb.VersionExpired(this.SafeGetHandle()) != (TimeBombButton.Ok))
                    res = TimeBombAction.Close;
            }
            else
            {
                TimeBombManager.TimeBomb.SaveLastDate();
                TimeBombManager.TimeBomb.State = TimeBombState.VersionExpiresIn;

                if (TimeBombManager.TimeBomb.IsVersionExpiresIn(TimeBombManager.TimeBomb.ExpirationsDays))
                {
                    if (TimeBombManager.TimeBomb.VersionExpiresIn(this.SafeGetHandle(), TimeBombManager.TimeBomb.DaysRemaining) == (TimeBombButton.Close))                       
                        res = TimeBombAction.Close;
                }
                if (res!=TimeBombAction.Close)
                    this.StartBombing();
            }
            return res;
        }
        #endregion

        #region DialogBox provider
        /// <summary>
        /// Yes/No confirmation with optional detail lines; a result that is not a DialogResult
        /// becomes None. The shorter overloads pass no details and then no owner.
        /// </summary>
        public DialogResult AskConfirm(IList<string> details, IntPtr owner, string contentKey, params string[] args)
        {
            object res = this.ShowMessageBox(owner, Translate(contentKey, args), Translate("se_confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, details);
            return (res is DialogResult) ? (DialogResult)res : DialogResult.None;
        }

        public DialogResult AskConfirm(IntPtr owner, string contentKey, params string[] args)
        {
            return AskConfirm(null, owner, contentKey, args);
        }

        public DialogResult AskConfirm(string contentKey, params string[] args)
        {
            return AskConfirm(IntPtr.Zero, contentKey, args);
        }


        #region Information

        /// <summary>
        /// Information box with translated title and text; the result is discarded.
        /// </summary>
        public void ShowMessage(IntPtr owner, string titleKey, string contentKey, params string[] args)
        {
            this.ShowMessageBox(owner, Translate(contentKey, args), Translate(titleKey), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Translates the message, hands it to WriteLog on a thread-pool thread through the
        /// delegate's BeginInvoke, then shows the error box without waiting for the log write.
        /// </summary>
        public void ShowError(IntPtr owner, string contentKey, params string[] args)
        {
            string contentMsg = Translate(contentKey, args);
            WriteLogDelegate dlgt = new WriteLogDelegate(WriteLog);
            dlgt.BeginInvoke(contentMsg, null, null);
            this.ShowMessageBox(owner, contentMsg, Translate("Title.MessageBox.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowError(string contentKey, params string[] args)
        {
            this.ShowError(IntPtr.Zero, contentKey, args);
        }

        public void ShowError(IntPtr owner, Exception ex)
        {
            // The exception's full ToString becomes the argument of the Unexpected Error: {0} key.
            this.ShowError(owner, "Unexpected Error: {0}", ex.ToString());
        }

        /// <summary>
        /// Without details the full exception text is only logged; the box shows ex.Message looked
        /// up as a localization key.
        /// </summary>
        public void ShowError(IntPtr owner, Exception ex, bool showDetails)
        {
            if (showDetails)
                this.ShowError(owner, ex);
            else
            {
                string contentMsg = Translate( "Unexpected Error: {0}", ex.ToString());
                WriteLogDelegate dlgt = new WriteLogDelegate(WriteLog);
                dlgt.BeginInvoke(contentMsg, null, null);
                this.ShowMessageBox(owner, LocalizedString.Get(ex.Message), Translate("Title.MessageBox.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void ShowError(Exception ex)
        {
            this.ShowError(IntPtr.Zero, ex);
        }

        /// <summary>
        /// Warning box with a single OK button and the same None fallback as AskConfirm.
        /// </summary>
        public DialogResult ShowAlert(IntPtr owner, string contentKey, params string[] args)
        {
            object res = this.ShowMessageBox(owner, Translate(contentKey, args), Translate("Title.MessageBox.Alert"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return (res is DialogResult) ? (DialogResult)res : DialogResult.None;
        }

        public DialogResult ShowAlert(string contentKey, params string[] args)
        {
            return this.ShowAlert(IntPtr.Zero, contentKey, args);
        }

        /// <summary>
        /// Information box with optional details; the overloads below drop details, then owner.
        /// </summary>
        public DialogResult ShowInfo(IList<string> details, IntPtr owner, string contentKey, params string[] args)
        {
            object res = this.ShowMessageBox(owner, Translate(contentKey, args), Translate("Title.MessageBox.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information, details);
            return (res is DialogResult) ? (DialogResult)res : DialogResult.None;
        }

        public DialogResult ShowInfo(IntPtr owner, string contentKey, params string[] args)
        {
            return this.ShowInfo(null, owner, contentKey, args);
        }

        public DialogResult ShowInfo(string contentKey, params string[] args)
        {
            return this.ShowInfo(IntPtr.Zero, contentKey, args);
        }


        #endregion

        #endregion
        #region IMessageBoxProvider (Impl)

        /// <summary>
        /// Fills in null details; the dictionary overload below forwards to the variant without
        /// icon.
        /// </summary>
        public object ShowMessageBox(IntPtr handle, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return this.ShowMessageBox(handle, message, title, buttons, icon, null);
        }

        public object ShowMessageBox(IntPtr handle, string message, string title, Dictionary<string, object> buttons)
        {
            return this.ShowMessageBox(handle, message, title, buttons, null);
        }

        /// <summary>
        /// Each of these overloads runs its InternalShowMessageBox variant on the UI thread,
        /// blocking the caller until the box closes, and returns whatever the box reports as
        /// ClickResult, such as the DialogResult attached to a standard button.
        /// </summary>
        public object ShowMessageBox(IntPtr handle, string message, string title, Dictionary<string, object> buttons, IList<string> details)
        {
            object dlgResult = null;
            MethodInvoker dlgt = delegate { InternalShowMessageBox(handle, message, title, buttons, out dlgResult, details); };
            if (this.InvokeRequired)
                this.Invoke(dlgt);
            else
                dlgt();
            return dlgResult;
        }

        public object ShowMessageBox(IntPtr handle, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, IList<string> details)
        {
            object dlgResult = null;
            MethodInvoker dlgt = delegate { InternalShowMessageBox(handle, message, title, buttons, icon, out dlgResult, details); };
            if (this.InvokeRequired)
                this.Invoke(dlgt);
            else
                dlgt();
            return dlgResult;
        }

        public object ShowMessageBox(IntPtr handle, string message, string title, Dictionary<string, object> buttons, MessageBoxIcon icon, IList<string> details)
        {
            object dlgResult = null;
            MethodInvoker dlgt = delegate { InternalShowMessageBox(handle, message, title, icon, buttons, out dlgResult, details); };
            if (this.InvokeRequired)
                this.Invoke(dlgt);
            else
                dlgt();
            return dlgResult;
        }

        /// <summary>
        /// Shows the buy-more-information form modally on the UI thread with the given title.
        /// </summary>
        public void ShowBuyMoreInfo(IntPtr handle, string message, string title)
        {
            MethodInvoker dlgt = delegate { InternalShowBuyMoreInfo(handle, message, title); };
            if (this.InvokeRequired)
                this.Invoke(dlgt);
            else
                dlgt();
        }

        /// <summary>
        /// Trace sink for error text; null and non-string values are ignored and trace failures
        /// swallowed.
        /// </summary>
        private delegate void WriteLogDelegate(object error);
        private static void WriteLog(object error)
        {
            try
            {
                if (error == null)
                    return;

                if (!(error is string))
                    return;

                Trace.WriteLine("SEMB > " + error);
            }
            catch
            {
            }
        }
       
        #endregion
        #region IUIFactory (Impl)
        private static IMessageBoxContent CreateMessageBoxContent()
        {
            return new MessageBoxContent();
        }

        /// <summary>
        /// Wraps a native window handle as an owner window through the platform helper.
        /// </summary>
        public IWin32Window GetWindow(IntPtr hwnd)
        {
            return SystemSpecific.Instance.GetWindow(hwnd);
        }

        /// <summary>
        /// Built through CreateForm, so it is constructed on the UI thread with the message as
        /// constructor argument.
        /// </summary>
        protected Form CreateBuyMoreInfo(string message)
        {
            return this.CreateForm(typeof(BuyMoreInfoForm), new object[] { message });
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Fills a localized template with args.
        /// </summary>
        protected static string Translate(string key, params string[] args)
        {
            return LocalizedString.Get(key, args);
        }

        private void InternalShowBuyMoreInfo(IntPtr handle, string message, string title)
        {
            IWin32Window owner = this.GetWindow(handle);
            Form frm = this.CreateBuyMoreInfo(message);
            frm.Text = title;
            frm.ShowDialog(owner);
        }

        /// <summary>
        /// Custom-button variant: each entry's key is a button label and its value what ClickResult
        /// reports; entries with null values get no button. When the owner is this hidden form the
        /// box centres on the screen. A details button appears only for non-empty details, and
        /// ShowDialog blocks until the box closes.
        /// </summary>
        private void InternalShowMessageBox(IntPtr handle, string message, string title, IEnumerable<KeyValuePair<string, object>> buttons, out object clickResult, IList<string> details)
        {
            IWin32Window owner = GetWindow(handle);
            IMessageBoxContent msgBox = CreateMessageBoxContent();
            IDynamicFormContainer msgForm = UIManager.GetDialogBoxContainerForm();

            if (owner == this) msgForm.Form.StartPosition = FormStartPosition.CenterScreen;
            
            msgBox.DoLayout();
            msgForm.Content = msgBox.Control;

            foreach (KeyValuePair<string, object> kvp in buttons)
            {
                if (kvp.Value != null)
                    msgBox.AddButton(kvp.Key, kvp.Value);
            }

            if (details != null && details.Count > 0)
            {
                msgBox.AddDetailButton(Translate("Button.Details"), details);
            }

            msgBox.Title = title;
            msgBox.Message = message;
            msgBox.StartFlash();
            msgForm.Form.ShowDialog(owner);

            clickResult = msgBox.ClickResult;
        }

        /// <summary>
        /// Same as the variant above plus an icon, with its own rule for choosing the owner.
        /// </summary>
        private void InternalShowMessageBox(IntPtr handle, string message, string title, MessageBoxIcon icon, IEnumerable<KeyValuePair<string, object>> buttons, out object clickResult, IList<string> details)
        {
            IWin32Window owner = this.GetWindow(handle);
            IMessageBoxContent msgBox = CreateMessageBoxContent();
            IDynamicFormContainer msgForm = UIManager.GetDialogBoxContainerForm();

            if (owner == this) msgForm.Form.StartPosition = FormStartPosition.CenterScreen;

            msgBox.DoLayout();
            msgForm.Content = msgBox.Control;

            msgBox.MessageIcon = icon;
            foreach (KeyValuePair<string, object> kvp in buttons)
            { 
                if(kvp.Value != null)
                    msgBox.AddButton(kvp.Key, kvp.Value);
            }
            if (details != null && details.Count > 0)
            {
                msgBox.AddDetailButton(Translate("Button.Details"), details);
            }

            msgBox.Title = title;
            msgBox.Message = message;
            msgBox.StartFlash();

            // A real owner other than this form centres the box on it; with no owner or this
            // hidden form, the current foreground window becomes the owner.
            if (owner != null && owner != this)
                msgForm.Form.StartPosition = FormStartPosition.CenterParent;
            else if (owner == null || owner == this)
                owner = GetWindow(global::Windows.WindowsHelper.GetForegroundWindow());

            msgForm.Form.BringToFront();
            msgForm.Form.ShowDialog(owner);

            clickResult = msgBox.ClickResult;
        }

        /// <summary>
        /// Standard-button variant; AddButtons maps the enum to localized buttons.
        /// </summary>
        private void InternalShowMessageBox(IntPtr handle, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, out object clickResult, IList<string> details)
        {
            IWin32Window owner = this.GetWindow(handle);
            IMessageBoxContent msgBox = CreateMessageBoxContent();
            IDynamicFormContainer msgForm = UIManager.GetDialogBoxContainerForm();

            if (owner == this) msgForm.Form.StartPosition = FormStartPosition.CenterScreen;

            msgBox.DoLayout();
            msgForm.Content = msgBox.Control;

            msgBox.MessageIcon = icon;

            AddButtons(msgBox, buttons);

            if (details != null && details.Count > 0)
            {
                msgBox.AddDetailButton(Translate("Button.Details"), details);
            }

            msgBox.Title = title;
            msgBox.Message = message;
            msgBox.StartFlash();
            msgForm.Form.ShowDialog(owner);

            clickResult = msgBox.ClickResult;
        }

        /// <summary>
        /// Adds localized buttons carrying the matching DialogResult: YesNo adds Yes and No, so
        /// AskConfirm gets DialogResult.Yes or No back. An enum value outside this switch adds no
        /// buttons.
        /// </summary>
        private static void AddButtons(IMessageBoxContent msgBox, MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    msgBox.AddButton(Translate("Button.Abort"), DialogResult.Abort);
                    msgBox.AddButton(Translate("Button.Retry"), DialogResult.Retry);
                    msgBox.AddButton(Translate("Button.Ignore"), DialogResult.Ignore);
                    break;

                case MessageBoxButtons.OK:
                    msgBox.AddButton(Translate("Button.OK"), DialogResult.OK);
                    break;

                case MessageBoxButtons.OKCancel:
                    msgBox.AddButton(Translate("Button.OK"), DialogResult.OK);
                    msgBox.AddButton(Translate("Button.Cancel"), DialogResult.Cancel);
                    break;

                case MessageBoxButtons.RetryCancel:
                    msgBox.AddButton(Translate("Button.Retry"), DialogResult.Retry);
                    msgBox.AddButton(Translate("Button.Cancel"), DialogResult.Cancel);
                    break;

                case MessageBoxButtons.YesNo:
                    msgBox.AddButton(Translate("Button.Yes"), DialogResult.Yes);
                    msgBox.AddButton(Translate("Button.No"), DialogResult.No);
                    break;

                case MessageBoxButtons.YesNoCancel:
                    msgBox.AddButton(Translate("Button.Yes"), DialogResult.Yes);
                    msgBox.AddButton(Translate("Button.No"), DialogResult.No);
                    msgBox.AddButton(Translate("Button.Cancel"), DialogResult.Cancel);
                    break;
            }
        }
        #endregion

        #region Notification
        /// <summary>
        /// Null until InitTaskbarNotifier runs near the end of startup, and Notify drops
        /// notifications until then; it also serves as the lock for every notifier change.
        /// </summary>
        private TaskbarNotifier m_taskbar_notifier;

        /// <summary>
        /// Returns the GROUPING_TEXT attribute of the notification configuration item named by the
        /// notification's State, or null when the item has none.
        /// </summary>
        private static string GetNotificationGroupAttributes(TaskBarNotification notif)
        {
            Com.EltaNex.Common.Configuration.IInitializable iNotif = Com.EltaNex.Common.Configuration.Initializer.GetIInitializable("Notification");
            NotificationItem item = NotificationConfigHelper.GetNotificationItem(notif.State.ToString(), iNotif);
            if (item.Attributes.ContainsKey("GROUPING_TEXT"))
                return item.Attributes["GROUPING_TEXT"];
            else
                return null;
        }
        /// <summary>
        /// Only string states, the content keys of ordinary notifications, can be grouped, and only
        /// if the configuration allows it; forced notifications, whose state is a bool, are not
        /// grouped.
        /// </summary>
        private static bool CanGroupNotifications(TaskBarNotification notif)
        {
            Com.EltaNex.Common.Configuration.IInitializable iNotif = Com.EltaNex.Common.Configuration.Initializer.GetIInitializable("Notification");
            bool res = false;
            if (notif.State is string)
                res = NotificationConfigHelper.CanGroup(notif.State.ToString(), iNotif);
            return res;
        }
        /// <summary>
        /// A bool state is the force flag and decides alone; a string state is looked up in the
        /// configuration; any other state is shown.
        /// </summary>
        private static bool CanShowNotifications(TaskBarNotification notif)
        {
            Com.EltaNex.Common.Configuration.IInitializable iNotif = Com.EltaNex.Common.Configuration.Initializer.GetIInitializable("Notification");
            bool res = true;
            if (notif.State is bool)
                res = (bool)notif.State;
            else if (notif.State is string)
                res = NotificationConfigHelper.CanShow(notif.State.ToString(), iNotif);
            return res;
        }
        /// <summary>
        /// When the clicked notification holds grouped sub-notifications, it is added to that list
        /// and the whole list opens in a flashing list form; a single notification does nothing.
        /// </summary>
        static void alrt_LinkClicked(object sender, EventArgs e)
        {
            TaskbarNotifier taskbar_notifier = sender as TaskbarNotifier;
            if (taskbar_notifier != null)
            {
                if (taskbar_notifier.CurrentNotification != null &&
                    taskbar_notifier.CurrentNotification.SubNotifications != null &&
                    taskbar_notifier.CurrentNotification.SubNotifications.Count > 0)
                {
                    taskbar_notifier.CurrentNotification.SubNotifications.Add(taskbar_notifier.CurrentNotification);
                    global::ZalreTix.Forms.NotificationsListForm nlf = new global::ZalreTix.Forms.NotificationsListForm();
                    nlf.Fill(taskbar_notifier.CurrentNotification.SubNotifications);
                    nlf.Show();
                    nlf.StartFlash();
                }
            }
        }

        /// <summary>
        /// Builds the taskbar notifier under its own lock: background and close-button bitmaps,
        /// title and content areas, the show, group and grouping-text callbacks, and click
        /// handlers. Only the content and the close button react to clicks, and the mouse-over
        /// options are switched on.
        /// </summary>
        private void InitTaskbarNotifier()
        {
            this.m_taskbar_notifier = new TaskbarNotifier();
            lock (m_taskbar_notifier)
            {                
                Bitmap _bmp;
                Assert.IsValid(_bmp = ImageHelper.GetBitmap("image.systray.background"));
                m_taskbar_notifier.SetBackgroundBitmap(_bmp, Color.FromArgb(255, 0, 255));
                m_taskbar_notifier.CanShowNotifCallBack = SESrv.CanShowNotifications;
                m_taskbar_notifier.CanGroupNotifCallBack = SESrv.CanGroupNotifications;
                m_taskbar_notifier.GetNotificationGroupCallBack = SESrv.GetNotificationGroupAttributes;
                Assert.IsValid(_bmp = ImageHelper.GetBitmap("image.systray.buttons"));
                m_taskbar_notifier.SetCloseBitmap(_bmp, Color.FromArgb(255, 0, 255), new Point(150, 2));
                m_taskbar_notifier.TitleRectangle = new Rectangle(2, 2, 166, 14);
                m_taskbar_notifier.ContentRectangle = new Rectangle(2, 22, 166, 95);

                m_taskbar_notifier.TitleClick += new EventHandler(SESrv.alrt_LinkClicked);
                m_taskbar_notifier.ContentClick += new EventHandler(SESrv.alrt_LinkClicked);

                m_taskbar_notifier.CloseClickable = true;
                m_taskbar_notifier.TitleClickable = false;
                m_taskbar_notifier.ContentClickable = true;
                m_taskbar_notifier.EnableSelectionRectangle = false;
                m_taskbar_notifier.KeepVisibleOnMousOver = true;
                m_taskbar_notifier.ReShowOnMouseOver = true;
            }
        }

        /// <summary>
        /// Whether a notification is logged depends on the configuration for its content key; this
        /// overload never forces it.
        /// </summary>
        public void Notify(string _title, string _content, params object[] _contentArgs)
        {
            Notify(NotificationConfigHelper.CanLog(_content), false, _title, _content, _contentArgs);
        }

        /// <summary>
        /// The notification's state is true when forced and the content key otherwise;
        /// CanShowNotifications and CanGroupNotifications read it back. Title and content are
        /// localized, the content with its arguments. Logged notifications go to the notification
        /// logger before being shown asynchronously, and calls before the notifier exists are
        /// dropped.
        /// </summary>
        public void Notify(bool log, bool _force, string _title, string _content, params object[] _contentArgs)
        {
            object state;
            if (_force)
                state = _force;
            else
                state = _content;

            if (m_taskbar_notifier == null)
                return;

            lock (m_taskbar_notifier)
            {
                TaskBarNotification notif = new TaskBarNotification(log, state, LocalizedString.Get(_title), LocalizedString.Get(_content, _contentArgs), 500, 4000, 500);
                if (log)
                {
                    Com.DrareNor.Logger.Notification _notif = new Com.DrareNor.Logger.Notification(DateTime.Now,
                        notif.Content, Guid.Empty, Guid.Empty);
                    UI.NotificationLogger.GetLogger().Log(_notif);
                }

                m_taskbar_notifier.ShowAsync(notif);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Set from the wizard's start option when the wizard ran in InitPrimaryLayer.
        /// </summary>
        string startUpCommand;
        public string StartUpCommand
        {
            get { return startUpCommand; }
            set { startUpCommand = value; }
        }
        #endregion



        #region Loaders
        /// <summary>
        /// Loads the mapping assembly for the object service. A failure is traced with the full
        /// path resolved against the current directory and whether that file exists, then rethrown
        /// so InitPrimaryLayer fails.
        /// </summary>
        private static System.Reflection.Assembly getMappingAssembly()
        {
            try
            {
                return System.Reflection.Assembly.Load("mapping");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Cannot load mapping.dll ('{0}' {1}) : \r\n {2}", Path.GetFullPath("mapping.dll"), 
                    (File.Exists(Path.GetFullPath("mapping.dll")) ? "" : "not ") + "exists!", ex)); 
                throw;
            }
        }

        /// <summary>
        /// Sets up database-backed configuration storage and hands it to the configuration
        /// initializer; InitPrimaryLayer calls it after the database update and content folder
        /// setup.
        /// </summary>
        private static void InitConfigStorage()
        {
            AConfigStorage.Init(new string[] { "DB" });
            Com.EltaNex.Common.Configuration.Initializer.Init(AConfigStorage.Get());
        }


        /// <summary>
        /// Guards InitVss: InitPrimaryLayer calls it for a new profile and InitSEComponents calls
        /// it again, and the second call returns at once.
        /// </summary>
        private bool m_isInit = false;

        /// <summary>
        /// Loads saved configuration state for the virtual space, notification settings and search
        /// client, initializes the virtual space with the incoming folder, which InitPrimaryLayer
        /// must set first, then fetches and initializes the peer service into m_ps.
        /// </summary>
        private void InitVss()
        {
            if (m_isInit) return;
            NotificationConfigHelper.Initialize();
            Com.EltaNex.Common.Configuration.Initializer.LoadState(m_vss as Com.EltaNex.Common.Configuration.IInitializable);
            Com.EltaNex.Common.Configuration.Initializer.LoadState(new global::ZalreTix.Server.Configuration.IInitializableNotif());
            Com.EltaNex.Common.Configuration.Initializer.LoadState(SearchClientFactory.Intance as Com.EltaNex.Common.Configuration.IInitializable);
            m_vss.Init(Global.Data.IncomingDirectoryPath);
            m_ps = PeerServiceSingleton.Get();
            m_ps.Init();
            IPeer localPeer = m_ps.Local;
            m_isInit = true;
        }

        /// <summary>
        /// Prepares everything before services start and returns false when startup should stop.
        /// The monitoring handler is hooked before the peer monitor can start, the object service
        /// initialized with the mapping assembly and the virtual space service created. The wizard
        /// appears only when the environment check fails, and cancelling it returns false. Then
        /// come the data folder, firewall check, database update, content folder, configuration
        /// storage and hidden incoming folder, in that order.
        /// </summary>
        private bool InitPrimaryLayer()
        {
            try
            {
                Global.PeerMonitor.PeerMonitoringStateChanged += new EventHandler<MonitorStateEventArgs>(PeerMonitor_MonitoringStateChanged);
                ObjectServiceSingleton.Init(SESrv.getMappingAssembly());
                m_vss = VirtualSpaceServiceSingleton.Get();
                m_vss.InitService();
                ZalreTix1_1.Wizard.WizardForm frm = new ZalreTix1_1.Wizard.WizardForm();
                if (!frm.IsEnvOK())
                {
                    WaitFormManager.SuspendVisibility();
                    if (frm.ShowDialog() != DialogResult.OK)
                        return false;
                    startUpCommand = frm.ZalreTixStartOption;
                }

                se_folder_path = frm.SEFolderPath;
                WaitFormManager.Visible = true;
                Program.CheckWindowsFirewall(null);
                if (DbManager.CheckAndUpdate()) { }
                InitContentManager();
                InitConfigStorage();

                Global.Data.IncomingDirectoryPath = Path.Combine(se_folder_path, INCOMING_DIR_NAME);
                if (!Directory.Exists(Global.Data.IncomingDirectoryPath))
                {
                    DirectoryInfo di = Directory.CreateDirectory(Global.Data.IncomingDirectoryPath);
                    di.Attributes |= FileAttributes.Hidden;
                }

                // A profile created by the wizard needs the peer service now, so InitVss runs
                // early; the profile is committed, made local, optionally registered on the WAN
                // and asked for a full sync. A failed registration only warns, and startup
                // continues.
                if (frm.NewProfile != null)
                {
                    InitVss();
                    frm.NewProfile.CommitLocally();
                    PeerServiceSingleton.Get().Local = frm.NewProfile;
                    if (frm.RegiterOnWan)
                    {
                        try
                        {
                            Global.PeerMonitor.RegisterOnWAN(frm.NewProfile.Name, frm.NewProfile.Description, frm.NewProfile.PublicKey);
                        }
                        catch
                        {
                            MessageBox.Show(this, LocalizedString.Get("Message.CannotRegister") + "\n" + (Global.PeerMonitor.LastError == null ? "" : Global.PeerMonitor.LastError.Message), LocalizedString.Get("se_info"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    frm.NewProfile.AskFullSync();
                }

                // Data.SEPath is published last; StartShell reads it later in startup.
                Global.Data.SEPath = se_folder_path;
                return true;
            }
            catch (Exception ex)
            {
                // Abort exceptions skip the error box but, like every failure here, are traced and
                // make this method return false.
                if (!(ex is AbortException))
                    MessageBoxHelper.Get().ShowError(this.Handle, ex.Message);
                Trace.WriteLine("InitPrimaryLayer error : " + ex);
            }
            return false;
        }
        #endregion
    }
}
