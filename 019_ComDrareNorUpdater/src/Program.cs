using System;
using System.Windows.Forms;

using Com.DrareNor.Updater.Forms;
using Com.DrareNor.Updater.Utils;
using Windows;

namespace Com.DrareNor.Updater
{
    /// <summary>
    /// Start of TallaVik.exe: <c>--update "url"</c> opens the updater on that update address (or
    /// package file), <c>--upgrade2pro</c> the upgrade to the professional version.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            string url = null;
            bool upgrade = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--update" && i + 1 < args.Length)
                    url = args[++i];
                else if (args[i] == "--upgrade2pro")
                    upgrade = true;
            }

            ProxyHelper.Init();
            ZalreTixUpdater updater = new ZalreTixUpdater();

            Form form;
            if (upgrade)
                form = new UpgradeForm(updater);
            else
            {
                updater.UpdateFilePath = url;
                form = new EDSUpdaterForm(updater, updater.EstimateStepCount());
            }
            // parent of the proxy credential dialog
            WindowsHelper.Register(form);
            Application.Run(form);
        }
    }
}
