using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Com.EltaNex.Common.Configuration;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using ZalreTix.Server;
using ZalreTix.Server.State;

namespace ZalreTix.Tests
{
    /// <summary>
    /// ServerHost &lt;data folder&gt; &lt;Explorer.exe options&gt;: the server as 021 starts it (017's state machine,
    /// publishing "Server"), its profile created in the data folder as a client asks it, then through the
    /// server's own services the group "Team", its folder "Plans" and the documents a.txt and b.txt. The
    /// licence checks still run and refuse (no licence; the unsigned build's time bomb is invalid): behind
    /// them, each client told to install a licence is told what the Started state tells it once they pass,
    /// that the server started. Then Explorer.exe on ZalreTix.NSExtension.dll with the options; prints
    /// what Explorer printed. ServerHost &lt;data folder&gt; --client [seconds]: the newer client's window
    /// (Client/ZalreTix.exe) instead, left open the given seconds (default 30), then ended.
    /// </summary>
    static class ServerHost
    {
        static void Main(string[] args)
        {
            string data = Directory.CreateDirectory(Path.Combine(args[0], "data")).FullName;
            AppConfigManager.UserDataPath = data;
            ServerStateContext context = new ServerStateContext
                { RemoteServer = ServerFactory.RemoteServerInstance, CoreServer = ServerFactory.CoreServerInstance };
            context.UserActionRequired += (s, e) =>
            {
                if (e.UserAction == EventType.EVT_USER_TRIAL_NERROR_INSTALL && e.ClientId != Guid.Empty)
                    context.RemoteServer.UpdateClients(EventType.ServerStarted, new UserActionRequiredArgs(e.ClientId, EventType.ServerStarted));
            };
            context.Start();
            context.CreateDatabase("alice", "a@x.test", "at the office", data, "pw", false, false);

            RemoteServer server = context.RemoteServer;
            XPeer me = server.PeerService.GetLocalPeer();
            // for the window a moderated group: its moderator (alice) is offered the recycle bin's restore
            XGroupType type = args.Length > 1 && args[1] == "--client" ? XGroupType.Moderated : XGroupType.Normal;
            XGroup team = server.GroupService.CreateGroup("Team", "", type, new List<Guid> { me.Id }, me.Id, "", false, null, null);
            XFolder plans = server.FolderService.AddFolder(team.RootFolderId, "Plans", "", "");
            foreach (string name in new[] { "a.txt", "b.txt" })
            {
                string file = Path.Combine(args[0], name);
                File.WriteAllText(file, "text of " + name);
                server.FolderService.AddDocument(plans.Id, file, "", "");
            }

            string outDir = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            string options = string.Concat(Array.ConvertAll(args, a => " \"" + a + "\"")).Substring(args[0].Length + 3);
            bool client = args.Length > 1 && args[1] == "--client";
            var psi = new ProcessStartInfo("mono", client ? Path.Combine("Client", "ZalreTix.exe") : "Explorer.exe ZalreTix.NSExtension.dll" + options)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = outDir };
            using (Process explorer = Process.Start(psi))
            {
                var output = explorer.StandardOutput.ReadToEndAsync();
                var error = explorer.StandardError.ReadToEndAsync();
                if (!explorer.WaitForExit(client ? 1000 * (args.Length > 2 ? int.Parse(args[2]) : 30) : 60000))
                    explorer.Kill();
                Console.WriteLine(output.Result + error.Result);
            }
            Console.Out.Flush();
            // the server's channels and threads would keep the process: the run ends here
            Process.GetCurrentProcess().Kill();
        }
    }
}
