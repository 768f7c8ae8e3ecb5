using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using CeLib;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;
using ZalreTix1_1.Export.Remotable;
using ZalreTix1_1.ServerForms;

namespace ZalreTix.Tests
{
    /// <summary>
    /// WinExplorerHost &lt;data folder&gt; &lt;Explorer.exe options&gt;: the desktop program behind its
    /// licence and time-bomb checks, without its window: the core started as SESrv starts it on a
    /// new database holding the group "Team" (created as the group pane creates one), its folder
    /// "Plans" and the documents a.txt and b.txt; the tray form; the remote server and remote
    /// factory published as SESrv publishes them. Then Explorer.exe on ZalreTixWinExplorer.dll with
    /// the options; the boxes the program opens meanwhile are answered as the user would (Cancel).
    /// Prints what Explorer printed, then "box ..." for each box answered here.
    /// </summary>
    static class WinExplorerHost
    {
        static string dir;
        static IPeer me;

        [STAThread]
        static void Main(string[] args)
        {
            dir = args[0];
            StartCore();
            IGroup g = GroupServiceSingleton.Get().CreateGroup("Team", "", GroupType.NORMAL, new List<IPeer> { me }, null, "", false);
            IFolder plans = g.RootFolder.AddFolder("Plans", "", null);
            foreach (string name in new[] { "a.txt", "b.txt" })
            {
                string file = Path.Combine(dir, name);
                File.WriteAllText(file, "text of " + name);
                plans.AddDocument(file, "", null);
            }

            SESrv srv = new SESrv(false, false);
            srv.CreateControl();
            RemoteServer rs = new RemoteServer();
            rs.Start(srv);
            rs.RegisterRemoteFactory();

            string exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string options = string.Concat(Array.ConvertAll(args, a => " \"" + a + "\"")).Substring(dir.Length + 3);
            var psi = new ProcessStartInfo("mono", "Explorer.exe ZalreTixWinExplorer.dll" + options)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = exeDir };
            List<string> boxes = new List<string>();
            using (Process explorer = Process.Start(psi))
            {
                var output = explorer.StandardOutput.ReadToEndAsync();
                var error = explorer.StandardError.ReadToEndAsync();
                // Explorer's calls run here on the tray form's thread: keep it pumping (90 s at most)
                DateTime until = DateTime.Now.AddSeconds(90);
                while (!explorer.WaitForExit(50))
                {
                    if (DateTime.Now > until)
                        explorer.Kill();
                    Application.DoEvents();
                    foreach (Form box in Application.OpenForms)
                        if (box != srv && box.Modal && box.Visible)
                        {
                            boxes.Add("box " + box.GetType().Name);
                            box.DialogResult = DialogResult.Cancel;
                            break;
                        }
                }
                Console.WriteLine(output.Result + error.Result);
            }
            foreach (string box in boxes)
                Console.WriteLine(box);
            Console.Out.Flush();
            // under Mono, closing the forms and services at exit may hang: the run ends here
            Process.GetCurrentProcess().Kill();
        }

        static void StartCore()
        {
            me = CoreStart.Start(dir);
        }
    }
}
