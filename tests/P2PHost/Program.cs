using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using CeLib;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;

namespace ZalreTix.Tests
{
    /// <summary>
    /// P2PHost &lt;folder&gt; &lt;scenario&gt; [b]: peer A (or, with "b", peer B, started by A) on a new
    /// database in folder/a (folder/b), networking started as the program starts it, listening on a
    /// free port of 127.0.0.1; each writes "id port" to folder/&lt;a|b&gt;.id and reads the other's.
    /// A then meets B through PeerMonitor (as the monitor does) and runs the scenario; each peer prints
    /// its links (SEP2PConnectionManager.Dump) and "RESULT ".
    /// </summary>
    static class P2PHost
    {
        static void Main(string[] args)
        {
            string root = args[0], scenario = args[1];
            bool isB = args.Length > 2;
            Process child = null;
            if (!isB)
                child = Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                    "\"" + Assembly.GetEntryAssembly().Location + "\" \"" + root + "\" " + scenario + " b") { UseShellExecute = false });
            string dir = Directory.CreateDirectory(Path.Combine(root, isB ? "b" : "a")).FullName;
            Start(dir);
            if (scenario == "sync" && !isB)
                GroupServiceSingleton.Get().CreateGroup("Team", "", GroupType.NORMAL, new List<IPeer> { PeerServiceSingleton.Get().Local }, null, "", false);

            int port = FreePort();
            FileShareEngine fse = BTServiceSingleton.Init(null);
            fse.Settings.ListenPort = port;
            VirtualSpaceServiceSingleton.Get().StartNetworking();
            File.WriteAllText(Path.Combine(root, (isB ? "b" : "a") + ".tmp"), Data.PeerId + " " + port);
            File.Move(Path.Combine(root, (isB ? "b" : "a") + ".tmp"), Path.Combine(root, (isB ? "b" : "a") + ".id"));
            string otherFile = Path.Combine(root, (isB ? "a" : "b") + ".id");
            while (!File.Exists(otherFile))
                Thread.Sleep(100);
            string[] o = File.ReadAllText(otherFile).Split(' ');
            Guid other = new Guid(o[0]);

            // the monitor saw the other peer on the LAN; a peer monitored is registered for sync,
            // except in "wronghash" where B expects another peer than A
            PeerMonitor.PeerWasSeen(other, new byte[] { 127, 0, 0, 1 }, int.Parse(o[1]), NetworkType.LAN);
            PeerMonitor.MonitorPeer(isB && scenario == "wronghash" ? Guid.NewGuid() : other);
            if (!isB)
            {
                // a message waits for B: the monitor's tick asks for B's synchronization
                Thread.Sleep(500);
                PeerMonitor.MessageSentTo(other, Guid.Empty);
                PeerMonitor.ForceSynchronization();
            }

            List<string> seen = new List<string>();
            if (scenario == "download")
                Download(fse, isB, other, seen);
            else
                Thread.Sleep(3000);
            StringWriter links = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(links);
            SEP2PConnectionManager.Instance.Dump();
            Console.SetOut(stdout);
            seen.Insert(0, links.ToString().Contains("o " + other + " on") ? "linked" : "no link");
            if (scenario == "sync")
            {
                // our groups, and the groups the other peer announced on its link
                seen.Add(string.Join(",", Data.Groups));
                foreach (string line in links.ToString().Split('\n'))
                    if (line.Trim().StartsWith("Group: "))
                        seen.Add(line.Trim().Substring(7));
            }
            Console.WriteLine("RESULT " + (isB ? "b " : "a ") + string.Join("|", seen));
            Console.Out.Flush();
            File.WriteAllText(Path.Combine(root, (isB ? "b" : "a") + ".done"), "");
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(root, (isB ? "a" : "b") + ".done")); i++)
                Thread.Sleep(100);
            if (child != null)
                child.WaitForExit(20000);
            Environment.Exit(0);
        }

        /// <summary>B holds a 50 KB content of a group of A and B; A downloads it.</summary>
        static void Download(FileShareEngine fse, bool isB, Guid other, List<string> seen)
        {
            for (int i = 0; i < 50 && SEP2PConnectionManager.Instance.SynchroConnectionCount == 0; i++)
                Thread.Sleep(100);
            Guid gid = new Guid("11111111-1111-1111-1111-111111111111"), cid = new Guid("22222222-2222-2222-2222-222222222222");
            PeerMonitor.CreateGroupLinks(gid, new Guid[] { Data.PeerId, other });
            byte[] content = new byte[50000];
            new Random(5).NextBytes(content);
            string file = Path.Combine(fse.Settings.SavePath, cid + ".ct");
            if (isB)
                File.WriteAllBytes(file, content);
            ManualResetEvent done = new ManualResetEvent(false);
            fse.DownloadComplete += delegate { done.Set(); };
            Dictionary<string, object> props = new Dictionary<string, object> { { "rsize", 50000L }, { "rsign", "s" } };
            FileShareManager man = fse.LoadFileShare(gid, Guid.Empty, cid, 16384, content.Length, MonoTorrent.Client.TorrentSettings.DefaultSettings(), props);
            fse.Start(man);
            if (isB)
                return;
            seen.Add(done.WaitOne(15000) ? "complete" : "incomplete");
            using (SHA1 sha = SHA1.Create())
                seen.Add(Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(file))) == Convert.ToBase64String(sha.ComputeHash(content)) ? "same hash" : "other hash");
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        static void Start(string dir)
        {
            string sdf = Path.Combine(dir, "SEDB.sdf");
            string exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            CeHelper.InstallCeDatabase(sdf, Path.Combine(exeDir, "install.sql"), false, 256, 256);
            DbManager.ChangeDBLayer("SqlServerCe", 5, string.Format("Data Source = \"{0}\"", sdf));
            DbManager.CheckAndUpdate();
            DbManager.ContentSavePath = Directory.CreateDirectory(Path.Combine(dir, "contents")).FullName;

            ObjectServiceSingleton.Init(Assembly.Load("mapping"));
            IVirtualSpaceService vss = VirtualSpaceServiceSingleton.Get();
            vss.InitService();
            AConfigStorage.Init(new string[] { "DB" });
            Initializer.Init(AConfigStorage.Get());
            Data.IncomingDirectoryPath = Directory.CreateDirectory(Path.Combine(dir, "incoming")).FullName;
            Initializer.LoadState(vss as IInitializable);
            vss.Init(Data.IncomingDirectoryPath);

            IPeerService ps = PeerServiceSingleton.Get();
            ps.Init();
            IPeer me = ps.CreatePeer(Path.GetFileName(dir), "peer", new RSACryptoServiceProvider(1024));
            me.CommitLocally();
            ps.Local = me;
            PeerMonitor.Init(Data.PeerId);
            GroupServiceSingleton.Get();
            IFolderService fs = FolderServiceSingleton.Get();
            fs.RootPath = Directory.CreateDirectory(Path.Combine(dir, "SE")).FullName;
            Data.SEPath = fs.RootPath;
        }
    }
}
