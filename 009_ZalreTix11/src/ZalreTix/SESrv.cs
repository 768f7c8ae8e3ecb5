using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using SEInterfaces.MsgBox;
using ZalreTix.Client;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Client.Remoting;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.Windows;
using ZalreTix.Commands.Static;
using ZalreTix.Forms.Conference;
using ZalreTix.Menus;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.Server.TimeBomb;

namespace ZalreTix
{
    /// <summary>
    /// The newer client's host: a hidden form with a tray icon. It registers with the server
    /// (ipc://SEIPCChannel/Server) through 011's Registration, and once registered builds the
    /// presentation model (PMZalreTix.Root) with the WinForms prompts and opens the main window
    /// (SEUIMain in ZalreTixForm). The services it hands out are the server's, through the proxy.
    /// It is also the message box helper of the parts shared with the desktop (005's password box...),
    /// as the desktop's SESrv is: its boxes are InfoBoxForms.
    /// </summary>
    public class SESrv : MessageBoxHelper, INotifier
    {
        private static SESrv instance;

        private readonly Registration registration;
        private readonly NotifyIcon trayIcon;
        private readonly PromptFactory prompt;
        private RemoteServerProxy proxy;
        private Form zalreTixForm;
        private Wizard.WizardForm wizard;
        private bool notificationsEnabled = true;

        public SESrv()
        {
            instance = this;
            Text = "ZalreTix";
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;

            prompt = PromptFactory.Create(PromptFactoryType.WinForms, null, this);

            // the tray menu: one line an entry (name, text, command), as the desktop's tray menu
            ContextMenuStrip menu = new ContextMenuStrip();
            WindowMenu.Add(menu.Items, "menuShowConsole", "Menu.ShowConsole", new ShowMainWindowCmd(this));
            WindowMenu.Add(menu.Items, "menuShowMonitoring", "Menu.Monitoring", new ShowMonitoringCmd());
            WindowMenu.Add(menu.Items, "menuReportBug", "Menu.BugReport", new ShowBugReportCmd());
            WindowMenu.Add(menu.Items, "menuFindUpdate", "Menu.Update", new ShowUpdaterCmd());
            ToolStripItem showHideNotif = WindowMenu.Add(menu.Items, "menuShowHideNotif", "Menu.Notifications.Hide", new ShowHideNotifCmd());
            WindowMenu.Add(menu.Items, "menuShowLog", "Log", new ShowLogCmd());
            WindowMenu.Add(menu.Items, "menuShowConfiguration", "Menu.Configuration", new ShowConfigCmd("ShowConfigCmd"));
            menu.Items.Add(new ToolStripSeparator());
            WindowMenu.Add(menu.Items, "menuQuit", "Menu.Quit", new QuitApplicationCmd());
            menu.Opening += delegate { new RefreshShowHideNotifCmd().Execute(showHideNotif); };
            trayIcon = new NotifyIcon { Text = "ZalreTix", ContextMenuStrip = menu, Icon = Icon, Visible = true };
            trayIcon.DoubleClick += delegate { ShowMainForm(); };

            registration = new Registration(Guid.NewGuid(), "ZalreTix", this);
            registration.Registered += Registration_Registered;
            registration.VersionExpired += Registration_VersionExpired;
            registration.RegistrationFailed += delegate(object sender, EventArgs e) { Stop(((RegistrationFailedArgs)e).Exception); };
            registration.IsClosing += delegate { Stop(null); };
            registration.WorkingDirectoryNotFound += Registration_WorkingDirectoryNotFound;
            registration.LicenseRequired += delegate { Stop(new Exception(LocalizedString.Get("License.must_register_application"))); };
        }

        public static SESrv Instance
        {
            get { return instance; }
        }

        public PromptFactory Prompt
        {
            get { return prompt; }
        }

        /// <summary>
        /// The settings kept by the server (IXAppConfigManager of the proxy).
        /// </summary>
        public IXAppConfigManager Proxy
        {
            get { return proxy; }
        }

        public ClientObserver ClientObserver
        {
            get { return registration.ClientObserver; }
        }

        public IXPeerService PeerService
        {
            get { return proxy.PeerService; }
        }

        public IXDocumentService DocumentService
        {
            get { return proxy.DocumentService; }
        }

        public IXFileTransfertService FileTransfertService
        {
            get { return proxy.FileTransfertService; }
        }

        public IXNetworkService NetworkService
        {
            get { return proxy.XNetworkService; }
        }

        public IXPeerMonitor PeerMonitor
        {
            get { return proxy.XPeerMonitor; }
        }

        public IXLicenseService LicenseService
        {
            get { return proxy.LicenseService; }
        }

        public IXTimeBombManager TimeBombManager
        {
            get { return proxy.TimeBombManager; }
        }

        public IXInitializer Initializer
        {
            get { return proxy; }
        }

        /// <summary>
        /// Whether the tray shows the server's notifications.
        /// </summary>
        public bool NotificationsEnabled
        {
            get { return notificationsEnabled; }
            set { notificationsEnabled = value; }
        }

        /// <summary>
        /// A notification of the server (011's observers): logged, as the desktop logs it, and shown by the
        /// tray while the notifications are on.
        /// </summary>
        public void Notify(string _title, string _content, params object[] _contentArgs)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => Notify(_title, _content, _contentArgs)));
                return;
            }
            string content = LocalizedString.Get(_content, _contentArgs);
            ZalreTix1_1.UI.NotificationLogger.GetLogger().Log(new Com.DrareNor.Logger.Notification(DateTime.Now, content, Guid.Empty, Guid.Empty));
            if (notificationsEnabled)
                trayIcon.ShowBalloonTip(4000, LocalizedString.Get(_title), content, ToolTipIcon.Info);
        }

        /// <summary>
        /// The main window (holding SEUIMain), null until it is first shown.
        /// </summary>
        public Form ZalreTixForm
        {
            get { return zalreTixForm; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Hide();
            try
            {
                registration.Start2();
            }
            catch (Exception ex)
            {
                Stop(ex);
            }
        }

        private void Registration_Registered(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => Registration_Registered(sender, e)));
                return;
            }
            proxy = registration.Proxy;
            prompt.Container = this;
            PMZalreTix.Root = new PMZalreTix(registration.ClientObserver, proxy, PromptFactory.Create(PromptFactoryType.WinForms, proxy.AppConfigManager, this));
            // the conferences' history in the profile's data folder, as the desktop keeps it
            SEConferenceManager.Initialize(AppConfigManager.UserDataPath, this);
            // the notification log there too (ShowNotifListCmd), as the desktop keeps it
            ZalreTix1_1.UI.NotificationLogger.Init(AppConfigManager.UserDataPath);
            ShowMainForm();
            // started with the trial about to end: the days left are told
            if (((RegistrationArgs)e).ExpiresIn)
                new ProExpiresInCmd().Execute(prompt);
        }

        /// <summary>
        /// The server did not start: the trial has ended. The user is asked to activate a licence or to quit.
        /// </summary>
        private void Registration_VersionExpired(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => Registration_VersionExpired(sender, e)));
                return;
            }
            proxy = registration.Proxy;
            new ProExpiredCmd().Execute(null);
        }

        /// <summary>
        /// The server has no profile yet: the wizard creates or restores one (the server goes on and
        /// the registration completes); closed without a profile, the client ends.
        /// </summary>
        private void Registration_WorkingDirectoryNotFound(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => Registration_WorkingDirectoryNotFound(sender, e)));
                return;
            }
            if (wizard != null)
                return;
            using (wizard = new Wizard.WizardForm(registration.Proxy, prompt))
            {
                if (wizard.ShowDialog() != DialogResult.OK)
                    Stop(null);
            }
            wizard = null;
        }

        /// <summary>
        /// Opens the main window (built on first call) or brings it back.
        /// </summary>
        public void ShowMainForm()
        {
            if (PMZalreTix.Root == null)
                return;
            if (zalreTixForm == null || zalreTixForm.IsDisposed)
            {
                zalreTixForm = new Form { Text = "ZalreTix", Icon = Icon, Width = 900, Height = 650 };
                SEUIMain main = new SEUIMain { Dock = DockStyle.Fill };
                zalreTixForm.Controls.Add(main);
                WindowMenu windowMenu = new WindowMenu(this);
                zalreTixForm.Controls.Add(windowMenu);
                zalreTixForm.MainMenuStrip = windowMenu;
                main.NavigationMenu = new MenuBuilder(windowMenu);
                Explorer.ViewLoader.Loader.RefreshNavigationMenu();
            }
            zalreTixForm.Show();
            if (zalreTixForm.WindowState == FormWindowState.Minimized)
                zalreTixForm.WindowState = FormWindowState.Normal;
            zalreTixForm.Activate();
        }

        /// <summary>
        /// Starts the updater beside the program on the update the server found.
        /// </summary>
        public void LaunchUpdate()
        {
            string url = proxy == null || proxy.UpdateService.LastUpdateInfo == null ? null : proxy.UpdateService.LastUpdateInfo.UpdateUrl;
            StartUpdater(string.IsNullOrEmpty(url) ? string.Empty : string.Format("--update \"{0}\"", url.Replace("\"", string.Empty)));
        }

        /// <summary>
        /// Starts the updater on the upgrade to the professional edition.
        /// </summary>
        public void Upgrade2Pro()
        {
            StartUpdater("--upgrade2pro");
        }

        private void StartUpdater(string arguments)
        {
            string directory = Path.GetDirectoryName(Application.ExecutablePath);
            string updater = Path.Combine(directory, "TallaVik.exe");
            if (!File.Exists(updater))
            {
                prompt.ShowAlert("Message.UpdaterNotFound");
                return;
            }
            Process.Start(new ProcessStartInfo(updater, arguments) { WorkingDirectory = directory });
        }

        /// <summary>
        /// Ends the client: an error is shown first (the server could not be reached or refused).
        /// </summary>
        private void Stop(Exception ex)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => Stop(ex)));
                return;
            }
            if (ex != null)
                prompt.ShowError(ex.Message, null);
            Close();
        }

        public override IWin32Window GetWindow(IntPtr hwnd)
        {
            return global::Windows.WindowsHelper.InternalWin32Window.FromHandle(hwnd);
        }

        protected override IEMessageBox CreateMessageBox()
        {
            return new InfoBoxForm();
        }

        /// <summary>
        /// Nothing in the client shows the buy-more box (the updater's --upgrade2pro does).
        /// </summary>
        protected override Form CreateBuyMoreInfo(string message)
        {
            throw new NotSupportedException();
        }

        protected override string Translate(string key, params string[] args)
        {
            return LocalizedString.Get(key, args);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            prompt.IsClosing = true;
            trayIcon.Visible = false;
            if (zalreTixForm != null)
                zalreTixForm.Dispose();
            PMZalreTix.Root = null;
            base.OnFormClosed(e);
        }
    }
}
