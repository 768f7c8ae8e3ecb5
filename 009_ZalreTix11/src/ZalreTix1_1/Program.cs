using System;
using System.IO;
using System.Windows.Forms;
using ZalreTix1_1.ServerForms;

namespace ZalreTix1_1
{
    /// <summary>
    /// ZalreTix.exe: the tray program, one a user. "--minimized" (the autostart) starts without
    /// the main window, "--console" offers the console (log) menu.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The folder of the program's files.
        /// </summary>
        public static string CurrentApplicationPath
        {
            get { return Path.GetDirectoryName(typeof(Program).Assembly.Location); }
        }

        /// <summary>
        /// The user's folder of the product's data.
        /// </summary>
        public static string CurrentUserApplicationPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DrareNor"); }
        }

        /// <summary>
        /// Lets the program through the Windows firewall (authorized application).
        /// </summary>
        public static void CheckWindowsFirewall(object state)
        {
            try
            {
                global::ZalreTix.Admin.Firewall.FirewallManager.AuthorizeApplication("ZalreTix", Application.ExecutablePath);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> Firewall: " + ex);
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // One tray program a user: a second start leaves at once (as the server's).
            if (global::Windows.SingleInstanceHelper.IsAlreadyRunning("UI"))
                return;
            bool showUI = Array.IndexOf(args, "--minimized") < 0;
            bool showConsole = Array.IndexOf(args, "--console") >= 0;
            SystemSpecific.Instance.LogEnable = showConsole;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SESrv srv = new SESrv(showUI, showConsole);
            Application.Run(srv);
        }
    }
}
