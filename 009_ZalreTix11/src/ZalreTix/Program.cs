using System;
using System.Windows.Forms;

namespace ZalreTix
{
    /// <summary>
    /// The newer client's start: the tray host, which connects to the server and opens the window.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            SESrv srv = new SESrv();
            SEInterfaces.MsgBox.MessageBoxHelper.Init(srv);
            Application.Run(srv);
        }
    }
}
