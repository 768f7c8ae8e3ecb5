using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Com.EltaNex.Common.CalneDex.SEConference;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;
using ZalreTix1_1.SEConference;

namespace ZalreTix.Tests
{
    /// <summary>
    /// P2PHost &lt;folder&gt; &lt;scenario&gt; [b]: peer A (or, with "b", peer B, started by A) on a new
    /// database in folder/a (folder/b), networking started as the program starts it, listening on a
    /// free port of 127.0.0.1; each writes "id port" to folder/&lt;a|b&gt;.id and reads the other's.
    /// A then meets B through PeerMonitor (as the monitor does) and runs the scenario; each peer prints
    /// its links (SEP2PConnectionManager.Dump) and "RESULT ". Scenario "conference": B alone, started by ServerHost --peer
    /// or DesktopHost window.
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
            CoreStart.Start(dir, Path.GetFileName(dir), "peer", () => PeerMonitor.Init(Data.PeerId));
            if (scenario == "sync" && !isB)
                GroupServiceSingleton.Get().CreateGroup("Team", "", GroupType.NORMAL, new List<IPeer> { PeerServiceSingleton.Get().Local }, null, "", false);
            if (scenario == "download" && isB)
                Share(root);

            int port = FreePort();
            FileShareEngine fse = BTServiceSingleton.Init(null);
            fse.Settings.ListenPort = port;
            VirtualSpaceServiceSingleton.Get().StartNetworking();
            File.WriteAllText(Path.Combine(root, (isB ? "b" : "a") + ".pk"), PeerServiceSingleton.Get().Local.PublicKey);
            File.WriteAllText(Path.Combine(root, (isB ? "b" : "a") + ".tmp"), Data.PeerId + " " + port);
            File.Move(Path.Combine(root, (isB ? "b" : "a") + ".tmp"), Path.Combine(root, (isB ? "b" : "a") + ".id"));
            string otherFile = Path.Combine(root, (isB ? "a" : "b") + ".id");
            for (int i = 0; i < 300 && !File.Exists(otherFile); i++)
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
                Download(root, isB, other, seen);
            else if (scenario == "team")
                Team(root, isB, other, seen);
            else if (scenario == "message")
                Messages(root, dir, isB, other, seen);
            else if (scenario == "conference")
                Conference(root, other, seen);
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
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(root, (isB ? "a" : "b") + ".done")); i++)
                Thread.Sleep(100);
            if (child != null)
                child.WaitForExit(20000);
            Environment.Exit(0);
        }

        /// <summary>B adds a 50 KB document to a group before its networking starts; A downloads the
        /// release's content from B: A loads its share in the engine (as a peer knowing the release does),
        /// the share is announced to the group, B's transfer manager finds the content in its
        /// database and seeds it.</summary>
        static void Share(string root)
        {
            string share = Path.Combine(root, "content");
            IGroup g = GroupServiceSingleton.Get().CreateGroup("Share", "", GroupType.NORMAL, new List<IPeer> { PeerServiceSingleton.Get().Local }, null, "", false);
            byte[] bytes = new byte[50000];
            new Random(5).NextBytes(bytes);
            string file = Path.Combine(root, "plan.bin");
            File.WriteAllBytes(file, bytes);
            IRelease r = g.RootFolder.AddDocument(file, "", null).Release;
            File.WriteAllText(share + ".tmp", g.Id + " " + r.DocumentId + " " + r.ReleaseContentId + " " + r.Size + " " + r.Signature);
            File.Move(share + ".tmp", share);
        }

        static void Download(string root, bool isB, Guid other, List<string> seen)
        {
            if (isB)
            {
                Thread.Sleep(5000);
                return;
            }
            for (int i = 0; i < 50 && SEP2PConnectionManager.Instance.SynchroConnectionCount == 0; i++)
                Thread.Sleep(100);
            string[] c = File.ReadAllText(Path.Combine(root, "content")).Split(' ');
            // the content's share, as a peer of the group that knows the release loads it
            Guid gid = new Guid(c[0]), cid = new Guid(c[2]);
            PeerMonitor.CreateGroupLinks(gid, new Guid[] { Data.PeerId, other });
            FileShareEngine fse = BTServiceSingleton.Init(null);
            ManualResetEvent done = new ManualResetEvent(false);
            fse.DownloadComplete += delegate { done.Set(); };
            Dictionary<string, object> props = new Dictionary<string, object> { { "brid", Guid.Empty.ToString() }, { "rsize", long.Parse(c[3]) }, { "rsign", c[4] } };
            fse.Start(fse.LoadFileShare(gid, new Guid(c[1]), cid, 16384, long.Parse(c[3]), MonoTorrent.Client.TorrentSettings.DefaultSettings(), props));
            seen.Add(done.WaitOne(20000) ? "complete" : "incomplete");
            string got = Path.Combine(DbManager.ContentSavePath, cid + ".ct");
            using (SHA1 sha = SHA1.Create())
                seen.Add(File.Exists(got) && Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(got)))
                    == Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(Path.Combine(root, "plan.bin")))) ? "same hash" : "other hash");
        }

        /// <summary>
        /// A creates a group with B as second member and adds a folder; B, which has accepted A, takes the
        /// invitation and confirms its registration (as its user does): the folder comes from A's redo
        /// log; A adds a folder and a document; B sees them after its sync and
        /// checks the document out with its content; A sees it, checks it out too (forced) and deletes it.
        /// </summary>
        static void Team(string root, bool isB, Guid other, List<string> seen)
        {
            IPeer o = Accepted(root, isB, other);
            string joined = Path.Combine(root, "b.joined");
            if (!isB)
            {
                // B's acknowledgements of A's changes: A is told of each, by its message id and group
                List<Guid> acked = new List<Guid>();
                VirtualSpaceServiceSingleton.Get().MethodInvocationAcknowledged += delegate(Exception e, DateTime local, DateTime mbone, Guid mid, Guid gid, Guid fid, Guid tid, DateTime dt)
                    { if (e == null && tid == other && gid != Guid.Empty) lock (acked) acked.Add(mid); };
                IGroup g = GroupServiceSingleton.Get().CreateGroup("Team", "", GroupType.NORMAL, new List<IPeer> { PeerServiceSingleton.Get().Local, o }, null, "", false);
                g.RootFolder.AddFolder("Early", "", null);
                File.WriteAllText(Path.Combine(root, "a.added"), "");
                for (int i = 0; i < 100 && !File.Exists(joined); i++)
                    Thread.Sleep(100);
                string file = Path.Combine(root, "spec.txt");
                File.WriteAllText(file, "shared");
                IDocument d = g.RootFolder.AddFolder("Specs", "", null).AddDocument(file, "", null);
                // B checks it out: A sees it; A deletes it: to the recycle bin on both
                for (int i = 0; i < 150 && !d.IsCheckOutByPeer(other); i++)
                    Thread.Sleep(100);
                seen.Add(d.IsCheckOutByPeer(other).ToString());
                // a second check-out is not refused: it is marked forced
                d.CheckOut(new MemoryStream(), null, "mine too");
                seen.Add(d.IsCheckOutForced.ToString());
                d.Delete();
                seen.Add(g.DeletedObject.Exists(x => x.Id == d.Id).ToString());
                lock (acked)
                    seen.Add("acked " + (acked.Count > 0 && acked.TrueForAll(m => Convert.ToInt32(DbManager.ExecuteScalar(null,
                        "SELECT COUNT(*) FROM t_sync_log WHERE fk_message_id=@mid AND fk_peer_id=@pid", DbManager.GetDbParameter("@mid", m), DbManager.GetDbParameter("@pid", other))) == 1)));
                return;
            }
            IGroup t = Join(root, joined);
            if (t == null)
                return;
            seen.Add(t.AccessGranted.ToString());
            string folders = "";
            for (int i = 0; i < 150 && !folders.Contains("Early:0,Specs:1"); i++)
            {
                Thread.Sleep(100);
                List<string> names = t.RootFolder == null ? new List<string>() : t.RootFolder.Folders.ConvertAll(f => f.Name + ":" + f.Documents.Count);
                names.Sort();
                folders = string.Join(",", names);
            }
            seen.Add(folders);
            if (!folders.Contains(":1"))
                return;
            IDocument b = t.RootFolder.Folders.Find(f => f.Name == "Specs").Documents[0];
            seen.Add(b.Name);
            // checked out with its content once that has come (a file transfer from A)
            MemoryStream content = new MemoryStream();
            for (int i = 0; i < 100 && content.Length == 0; i++)
            {
                try { b.CheckOut(content, null, "editing"); }
                catch (Exception) { Thread.Sleep(100); }
            }
            seen.Add(System.Text.Encoding.UTF8.GetString(content.ToArray()));
            for (int i = 0; i < 300 && !b.IsDeleted; i++)
                Thread.Sleep(100);
            seen.Add(b.IsDeleted + "," + t.DeletedObject.Exists(x => x.Id == b.Id));
        }

        /// <summary>
        /// A sends B a message (the contact's SendMessage, as its node sends it), then one to the group
        /// "Team" B has joined (as in "team"), then opens a conference with B in the desktop's conference
        /// manager (initialised as SESrv does, with its tray form) and says a line in it. Each peer gives the
        /// messages it was told of, B what it stored, and each how often its conference window holds the line.
        /// </summary>
        static void Messages(string root, string dir, bool isB, Guid other, List<string> seen)
        {
            IPeerService ps = PeerServiceSingleton.Get();
            IPeer o = Accepted(root, isB, other);
            List<string> told = new List<string>();
            Guid confId = Guid.Empty;
            ps.PeerMessageReceived += delegate(Exception e, bool local, IInstantMessage im) { lock (told) told.Add("peer:" + im.Content); };
            GroupServiceSingleton.Get().GroupMessageReceived += delegate(Exception e, bool local, IInstantMessage im) { lock (told) told.Add("group:" + im.Content); };
            ps.SEConfMessageReceived += delegate(object s, SEConfMessageArgs e) { lock (told) told.Add("conf:" + e.Message.MessageContent); confId = e.ConferenceId; };
            Form tray = null;
            ManualResetEvent up = new ManualResetEvent(false);
            Thread ui = new Thread(delegate() { tray = new Form(); IntPtr h = tray.Handle; up.Set(); Application.Run(); }) { IsBackground = true };
            ui.Start();
            up.WaitOne();
            SEConferenceManager.Initialize(ps, dir, tray);
            string joined = Path.Combine(root, "b.joined"), got = Path.Combine(root, "b.got");
            ConferenceView view = null;
            if (!isB)
            {
                IGroup g = GroupServiceSingleton.Get().CreateGroup("Team", "", GroupType.NORMAL, new List<IPeer> { ps.Local, o }, null, "", false);
                File.WriteAllText(Path.Combine(root, "a.added"), "");
                for (int i = 0; i < 100 && !File.Exists(joined); i++)
                    Thread.Sleep(100);
                o.SendMessage("hello b");
                g.SendMessage("hello team");
                // the conference view's peers: the local peer first, then the chosen ones; its send box
                tray.Invoke((MethodInvoker)delegate
                {
                    bool created;
                    view = SEConferenceManager.Get().FindOrCreateConferenceView(new List<IPeer> { ps.Local, o }, out created);
                    view.SafeShow();
                    view.ConferenceData.SendMessage("hello conf");
                });
                for (int i = 0; i < 300 && !File.Exists(got); i++)
                    Thread.Sleep(100);
            }
            else
            {
                if (Join(root, joined) == null)
                    return;
                for (int i = 0; i < 300 && told.Count < 3; i++)
                    Thread.Sleep(100);
                Thread.Sleep(1000);
                List<IInstantMessage> stored = new List<IInstantMessage>();
                ps.Local.FindReceivedMessages(stored);
                seen.Add(string.Join(",", stored.ConvertAll(m => m.Content + "<" + (m.From == other))));
                if (confId != Guid.Empty)
                    tray.Invoke((MethodInvoker)delegate { bool created; view = SEConferenceManager.Get().FindOrCreateConferenceView(null, confId, out created); });
                File.WriteAllText(got, "");
            }
            Thread.Sleep(1000);
            lock (told)
            {
                told.Sort();
                seen.Add(string.Join(",", told));
            }
            int shown = 0;
            if (view != null)
                tray.Invoke((MethodInvoker)delegate { shown = view.ConferenceData.MessagesReceived.FindAll(m => "hello conf".Equals(m.MessageContent)).Count; });
            seen.Add("shown " + shown);
        }

        /// <summary>
        /// B only, beside a server or the desktop (ServerHost --peer, DesktopHost window): takes the other peer as
        /// accepted, prints each conference line and each message it is told of (writing b.told), and ends once the
        /// other is done.
        /// </summary>
        static void Conference(string root, Guid other, List<string> seen)
        {
            Accepted(root, true, other);
            PeerServiceSingleton.Get().SEConfMessageReceived += delegate(object s, SEConfMessageArgs e)
            {
                Told(root, seen, "conf:" + e.Message.MessageContent, e.Message.FromPeer.Id == other);
            };
            PeerServiceSingleton.Get().PeerMessageReceived += delegate(Exception e, bool local, IInstantMessage im)
            {
                Told(root, seen, "peer:" + im.Content, im.From == other);
            };
            for (int i = 0; i < 9000 && !File.Exists(Path.Combine(root, "a.done")); i++)
                Thread.Sleep(100);
        }

        /// <summary>B prints what it is told of, keeps it for its RESULT and says so (b.told).</summary>
        static void Told(string root, List<string> seen, string line, bool fromOther)
        {
            Console.WriteLine(line);
            lock (seen) seen.Add(line + (fromOther ? " from a" : ""));
            File.WriteAllText(Path.Combine(root, "b.told"), "");
        }

        /// <summary>
        /// The other peer, once linked, known and accepted (INSTALLED) by this one.
        /// </summary>
        static IPeer Accepted(string root, bool isB, Guid other)
        {
            for (int i = 0; i < 50 && SEP2PConnectionManager.Instance.SynchroConnectionCount == 0; i++)
                Thread.Sleep(100);
            IPeer o = PeerServiceSingleton.Get().CreatePeer(other, isB ? "a" : "b", "", "peer", File.ReadAllText(Path.Combine(root, (isB ? "a" : "b") + ".pk")));
            o.Characteristics |= PeerCharacteristic.INSTALLED;
            o.CommitLocally();
            return o;
        }

        /// <summary>
        /// B takes A's invitation to "Team" once A has added to it, and confirms its registration (as its user does).
        /// </summary>
        static IGroup Join(string root, string joined)
        {
            IGroup t = null;
            for (int i = 0; i < 100 && ((t = GroupServiceSingleton.Get().LoadGroupByName("Team")) == null || !File.Exists(Path.Combine(root, "a.added"))); i++)
                Thread.Sleep(100);
            if (t == null)
                return null;
            GroupServiceSingleton.Get().SecuredWelcomePeerRemoteChecked(t);
            t.ConfirmRegistration(true);
            File.WriteAllText(joined, "");
            return t;
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }
    }
}
