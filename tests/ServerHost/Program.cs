using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.PeerService;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Plugin;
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
    /// (Client/ZalreTix.exe) instead, left open the given seconds (default 30), then ended. ServerHost
    /// &lt;data folder&gt; --mail &lt;SMTP port&gt;: the mail plug-in's digest of another peer's changes (below).
    /// A last "--peer" (--client seconds --peer) adds the peer "b" to Team (SecondPeer); ServerHost &lt;data folder&gt;
    /// --peer &lt;line&gt; [message]: the line said in a conference of Team's members (or sent to b as a message), without
    /// a window.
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
            bool wan = args.Length > 3 && args[1] == "--wan";
            string wanFailed = null;
            context.WanRegisteringFailed += (s, e) => wanFailed = e.Message;
            context.CreateDatabase(wan ? "bob" : "alice", "a@x.test", "at the office", data, "pw", wan, false);
            if (wan)
                Wan(context, args[2], args[3], wanFailed);
            // --peer: a second peer "b" (out/P2PHost.exe, another process), known and linked, member of Team
            bool peer = Array.IndexOf(args, "--peer") > 0;
            Guid b = peer ? SecondPeer(context, args[0]) : Guid.Empty;

            RemoteServer server = context.RemoteServer;
            XPeer me = server.PeerService.GetLocalPeer();
            // for the window a moderated group: its moderator (alice) is offered the recycle bin's restore
            XGroupType type = args.Length > 1 && args[1] == "--client" ? XGroupType.Moderated : XGroupType.Normal;
            XGroup team = server.GroupService.CreateGroup("Team", "", type, peer ? new List<Guid> { me.Id, b } : new List<Guid> { me.Id }, me.Id, "", false, null, null);
            XFolder plans = server.FolderService.AddFolder(team.RootFolderId, "Plans", "", "");
            foreach (string name in new[] { "a.txt", "b.txt" })
            {
                string file = Path.Combine(args[0], name);
                File.WriteAllText(file, "text of " + name);
                server.FolderService.AddDocument(plans.Id, file, "", "");
            }

            // --mail <SMTP port>: the plug-ins loaded and started as the Started state does; the mail plug-in's
            // settings (MailMgr) set through the server's Initializer, its SMTP server on 127.0.0.1; a new
            // document and a check-in of the peer bob arrive as the object space hands a group message on
            // (MulticastChannel's header, VirtualSpaceManager's invocation); the local user adds c.txt; the
            // server stops (its stop unloads the plug-ins)
            if (args.Length > 2 && args[1] == "--mail")
            {
                if (PluginsManager.InitAllPlugins())
                    PluginsManager.LoadAllPlugins(server);
                IXInitializable mailer = server.Initializer.GetIInitializable("MailMgr");
                mailer.SetValue("Enable", "True");
                mailer.SetValue("Email", "alice@x.test");
                mailer.SetValue("Server", "127.0.0.1:" + args[2]);

                ICoreServer core = context.CoreServer;
                IPeer bob = core.PeerService.CreatePeer(Guid.NewGuid(), "bob", "b@x.test", "at home", new RSACryptoServiceProvider().ToXmlString(false));
                var manager = (DocumentManager)core.DocumentService;
                Guid did = Guid.NewGuid(), rid = Guid.NewGuid();
                var creation = new Dictionary<string, object> { { "name", "report.txt" }, { "descr", "" }, { "dSign", "" },
                    { "dSize", 12L }, { "cDate", DateTime.Now }, { "vStorage", SEInterfaces.DocCharact.Default } };
                var calls = new[] { new { Method = 2, Args = new object[] { team.Id, did, plans.Id, bob.Id, creation } },
                    new { Method = 8, Args = new object[] { rid, team.Id, did, rid, new object[] { "", 12L, did, "", 12L, 1, bob.Id, DateTime.Now, "second draft", null, 131072, 0 } } } };
                foreach (var call in calls)
                {
                    ThreadMessageHeader.SetHeader(Guid.NewGuid(), team.Id, bob.Id, Guid.Empty, DateTime.Now).LocalCall = false;
                    try { core.ObjectService.Invoke(ThreadMessageHeader.GetHeader(), manager.TypeId, manager.Id, false, true, call.Method, call.Args); }
                    catch (Exception ex) { Console.WriteLine("bob's message " + call.Method + ": " + ex.GetBaseException().Message); }
                    finally { ThreadMessageHeader.ResetHeader(); }
                }
                string own = Path.Combine(args[0], "c.txt");
                File.WriteAllText(own, "text of c.txt");
                server.FolderService.AddDocument(plans.Id, own, "", "");
                server.Stop();
                Console.Out.Flush();
                Process.GetCurrentProcess().Kill();
            }

            // --peer <line>: the line said in a conference of Team's members, as the client's conference sends it;
            // b prints what it got
            if (args.Length > 2 && args[1] == "--peer")
            {
                // b as the group's conference view reads it: online (offered) or not
                XPeer online = new List<XPeer>(server.GroupService.GetPeers(team.Id)).Find(p => p.Id == b);
                if (args.Length > 3 && args[3] == "message")
                {
                    // "message": b as the contacts' list and Team's members read it, its message entries offered or
                    // not; the line sent as their message box sends it
                    XPeer contact = new List<XPeer>(server.PeerService.GetKnownPeers()).Find(p => p.Id == b);
                    bool offered = (contact.Characteristics & XPeerCharacteristics.Friend) != 0 && (online.Characteristics & XPeerCharacteristics.CanReceiveMessage) != 0;
                    Console.WriteLine("RESULT a b message " + offered);
                    if (offered)
                        server.PeerService.SendMessage(b, args[2]);
                }
                else
                {
                    Console.WriteLine("RESULT a b up " + ((online.Characteristics & XPeerCharacteristics.IsUp) != 0));
                    server.PeerService.SendMessage(Guid.NewGuid(), new List<Guid> { me.Id, b }, args[2]);
                }
                for (int i = 0; i < 300 && !File.Exists(Path.Combine(args[0], "b.told")); i++)
                    Thread.Sleep(100);
                File.WriteAllText(Path.Combine(args[0], "a.done"), "");
                Thread.Sleep(1000);
                Process.GetCurrentProcess().Kill();
            }

            // --client: the plug-ins started as the Started state does (the client's settings window shows their pages)
            if (args.Length > 1 && args[1] == "--client" && PluginsManager.InitAllPlugins())
                PluginsManager.LoadAllPlugins(server);

            string outDir = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            string options = string.Concat(Array.ConvertAll(args, a => " \"" + a + "\"")).Substring(args[0].Length + 3);
            bool client = args.Length > 1 && args[1] == "--client";
            // the window behind the checks: the Started state's networking and search engine
            if (client && !peer)
                ZalreTix.Server.State.Concrete.StartedState.StartNetworking(context);
            // the profile's folder the server recorded (HKCU DATA) written out now for the program started next
            // (Mono writes a changed key some seconds later; a process reading it before finds none)
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\DrareNor").Flush();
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
            File.WriteAllText(Path.Combine(args[0], "a.done"), "");
            Console.Out.Flush();
            // the server's channels and threads would keep the process: the run ends here
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// The server's networking (the Started state's), then the peer "b" in out/P2PHost.exe's "conference" scenario
        /// in the folder (CoreStart.SecondPeer). Returns b's id once linked.
        /// </summary>
        static Guid SecondPeer(ServerStateContext context, string root)
        {
            ZalreTix.Server.State.Concrete.StartedState.StartNetworking(context);
            string outDir = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            return CoreStart.SecondPeer(root, Path.Combine(outDir, "P2PHost.exe"));
        }

        /// <summary>
        /// ServerHost &lt;folder&gt; --wan &lt;other's name&gt; &lt;shared folder&gt;: the profile "bob" is created with its WAN
        /// registration (the meeting point and relay named by the data folder's zalreTix.exe.user.config);
        /// behind the checks the Started state's networking; then, once on the relay, the registration's
        /// status, searches of the other's name and of a name nobody has (as the client's Find pane asks),
        /// the found peer (once the other has searched too: a known peer is no longer listed) taken as a
        /// trusted contact and the link to it. Prints "RESULT " and ends.
        /// </summary>
        static void Wan(ServerStateContext context, string other, string shared, string wanFailed)
        {
            List<string> seen = new List<string> { wanFailed == null ? "registered" : "registration failed: " + wanFailed };
            ZalreTix.Server.State.Concrete.StartedState.StartNetworking(context);
            for (int i = 0; i < 300 && !Com.EltaNex.Relay.RalsaTix.IsConnectedToRelay; i++)
                Thread.Sleep(100);
            seen.Add("relay " + Com.EltaNex.Relay.RalsaTix.IsConnectedToRelay);
            RemoteServer server = context.RemoteServer;
            seen.Add("status " + server.XPeerMonitor.IsRegisterOnWeb(server.PeerService.GetLocalPeer().Id));
            XPeer found = null;
            for (int i = 0; i < 300 && found == null; i++, Thread.Sleep(100))
                foreach (XPeer p in server.PeerService.DiscoverPeersOnWan(Guid.NewGuid(), other))
                    found = p;
            seen.Add("found " + (found == null ? "none" : found.Name));
            seen.Add("nobody " + server.PeerService.DiscoverPeersOnWan(Guid.NewGuid(), "nobody-has-this-name").Count);
            File.WriteAllText(Path.Combine(shared, "bob.searched"), "");
            for (int i = 0; i < 600 && !File.Exists(Path.Combine(shared, other + ".searched")); i++)
                Thread.Sleep(100);
            if (found != null)
            {
                IPeer contact = PeerServiceSingleton.Get().CreatePeer(found.Id, found.Name, found.Email, found.Description, found.PublicKey);
                contact.Characteristics |= SEInterfaces.PeerCharacteristic.TRUSTED_PEER;
                contact.CommitLocally();
                File.WriteAllText(Path.Combine(shared, "bob.trusted"), "");
                seen.Add(WaitRelayedLink(found.Id));
                // the link stays until the other has seen it too
                File.WriteAllText(Path.Combine(shared, "bob.done"), "");
                for (int i = 0; i < 300 && !File.Exists(Path.Combine(shared, other + ".done")); i++)
                    Thread.Sleep(100);
            }
            Console.WriteLine("RESULT " + string.Join("|", seen));
            Console.Out.Flush();
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>"linked" once the synchronization holds a valid link to the peer through the relay.</summary>
        static string WaitRelayedLink(Guid peer)
        {
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
            {
                StringWriter links = new StringWriter();
                TextWriter stdout = Console.Out;
                Console.SetOut(links);
                SEP2PConnectionManager.Instance.Dump();
                Console.SetOut(stdout);
                if (Regex.IsMatch(links.ToString(), "o " + peer + " (=>=>|<=<=) Relay"))
                    return "linked";
            }
            return "no link";
        }
    }
}
