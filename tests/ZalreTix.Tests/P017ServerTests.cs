/*
 * Runs the server program under Mono as a separate process with a throwaway home, talks to it over
 * IPC as a client would, and checks profile creation, the group, document and licence services,
 * starting and stopping, profile restore, password states and peers linking over the network.
 * ServerRun writes a Mono registry file that names the data folder, starts the process and
 * captures its output, and its Connect retries until the server accepts an Observer. The Observer
 * collects the events the server pushes so a test can wait for one. CreatedProfile creates one
 * profile that every test in P017ServerTests shares. The test classes here share the "Server
 * program" collection, so xUnit runs them one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using Xunit;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EndPoint;
using ZalreTix.Remote.Server;

namespace ZalreTix.Tests
{
    /// <summary>
    /// The server program (out/Server/ZalreTix.exe) in a home of its own, its data folder named in the
    /// registry Mono keeps there. The IPC port SEIPCChannel is fixed by the code: one server at a time.
    /// </summary>
    public sealed class ServerRun : IDisposable
    {
        public const string Url = "ipc://SEIPCChannel/Server";
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// A Guid in the "N" format makes each run's home unique. HOME points the process here, so
        /// Mono's registry and the profile land inside it, and Dispose deletes the whole tree.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "srv" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A null dataPath gives a fresh data folder under Home. A given path, as in the password
        /// test, lets the server open a database that already exists there.
        /// </summary>
        public ServerRun(string dataPath = null)
        {
            DataPath = dataPath ?? Path.Combine(Home, "data");
            // Mono keeps the CurrentUser registry as folders under $HOME/.mono/registry, each
            // key's values in a values.xml. Writing the DATA value here is how the server learns
            // its data folder before it starts.
            string registry = Path.Combine(Home, ".mono", "registry", "CurrentUser", "software", "drarenor");
            Directory.CreateDirectory(registry);
            Directory.CreateDirectory(DataPath);
            File.WriteAllText(Path.Combine(registry, "values.xml"),
                "<values>\n<value name=\"DATA\" type=\"string\">" + DataPath + "</value>\n</values>\n");
            // The process starts inside the constructor, so every ServerRun must be disposed, or
            // the server outlives the test.
            process = Start();
        }

        public string DataPath { get; private set; }

        /// <summary>
        /// The output handlers run on other threads while a test reads, so both sides lock the same
        /// builder.
        /// </summary>
        public string Output { get { lock (output) return output.ToString(); } }

        public Process Start()
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramRunner.OutDir, "Server", "ZalreTix.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Path.Combine(ProgramRunner.OutDir, "Server")
            };
            psi.EnvironmentVariables["HOME"] = Home;
            // MONO_IOMAP=all makes Mono map backslashes and ignore case in file paths.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // MONO_TRACE_LISTENER sends Trace output to stdout, so trace lines, such as the
            // "--Abort--> Stop" that one test checks, reach Output.
            psi.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            var p = new Process { StartInfo = psi };
            // One handler serves both streams, so stdout and stderr lines interleave in the order
            // they arrive. At the end of a stream e.Data is null and an empty line is appended.
            DataReceivedEventHandler keep = (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.OutputDataReceived += keep;
            p.ErrorDataReceived += keep;
            p.Start();
            // Asynchronous reading can only begin after Start. It keeps draining both pipes, so a
            // chatty server cannot block on a full pipe.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Connects as the clients do (012's endpoint) and registers the observer.</summary>
        public RemoteServer Connect(Observer observer)
        {
            RemoteServer server = EndPointFactory.CreateFactory(EndPointType.Ipc).CreateClientEndPoint().Connect(Url);
            // The proxy is made once, and Register is what first reaches the server. The loop
            // gives up after 301 tries 100 ms apart (about 30 s), or at once if the process has
            // ended, and puts the captured output in the exception.
            for (int i = 0; ; i++)
            {
                try
                {
                    server.Register(observer);
                    return server;
                }
                catch (RemotingException)
                {
                    if (i == 300 || process.HasExited) throw new Exception("server not reached:\n" + Output);
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Stops the server as ZalreTix.Admin.exe --server stop does, and gives its exit code.</summary>
        public int Stop()
        {
            // Disposing the remote object at Url asks the server to shut down.
            try
            {
                ((IDisposable)Activator.GetObject(typeof(MarshalByRefObject), Url)).Dispose();
            }
            catch (RemotingException)
            {
                // the connection may close as the server stops (as the Admin program expects)
            }
            // The captured output is the assert's message, so a server that fails to stop within
            // 30 s shows its log. The tests expect an exit code of 1 after a normal stop.
            Assert.True(process.WaitForExit(30000), Output);
            return process.ExitCode;
        }

        public void Dispose()
        {
            // After Stop the process has already exited, so Dispose only deletes the home.
            // Otherwise it kills the server first. An IOException from files still held is
            // ignored.
            if (!process.HasExited) { process.Kill(); process.WaitForExit(); }
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }

    /// <summary>A client's observer: keeps the events the server sends.</summary>
    public class Observer : RemoteClientObserver
    {
        /// <summary>
        /// Update is called on a remoting thread while Wait runs on the test thread. The list
        /// serves both as the lock and as the monitor they signal through.
        /// </summary>
        private readonly List<EventType> events = new List<EventType>();

        public Observer() : base(Guid.NewGuid(), "test") { }

        public override void Ping() { }

        public override void PingClient(int eventType, object args) { }

        public override void Update(EventType eventType, EventArgs args)
        {
            // PulseAll wakes any waiting Wait so it checks the list again.
            lock (events) { events.Add(eventType); Monitor.PulseAll(events); }
        }

        public void Clear()
        {
            lock (events) events.Clear();
        }

        /// <summary>Waits for one of the events and forgets what came before it.</summary>
        public bool Wait(params EventType[] any)
        {
            // The deadline is fixed once, so events that do not match cannot stretch the 30 s.
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            lock (events)
            {
                int i;
                // Finds the first matching event and otherwise sleeps for the time left. Math.Max
                // turns a deadline already past into 0, so Monitor.Wait returns false at once.
                // Example: with [A, GroupStateChanged, B] and a wait for GroupStateChanged, i is
                // 1, so A and the match are removed and B stays for the next Wait.
                while ((i = events.FindIndex(e => Array.IndexOf(any, e) >= 0)) < 0)
                    if (!Monitor.Wait(events, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds))) return false;
                events.RemoveRange(0, i + 1);
                return true;
            }
        }
    }

    /// <summary>A server whose profile a client created; stopped after the class's tests.</summary>
    public sealed class CreatedProfile : IDisposable
    {
        /// <summary>
        /// xUnit builds the fixture once for P017ServerTests and disposes it after the class's last
        /// test, so its server lives through all of them.
        /// </summary>
        public readonly ServerRun Run = new ServerRun();
        public readonly Observer Events = new Observer();
        public readonly RemoteServer Server;

        public CreatedProfile()
        {
            Server = Run.Connect(Events);
            // A server without a database first reports WorkingDirectoryNotFound. Only after that
            // event is a profile created.
            Assert.True(Events.Wait(EventType.WorkingDirectoryNotFound), Run.Output);
            try
            {
                Server.CreateDatabase("alice", "alice@example.test", "at the office", Run.DataPath, "pw", false, false);
            }
            catch (RemotingException e)
            {
                // Wrapping the failure with the server's output shows why the creation failed.
                throw new Exception(Run.Output, e);
            }
        }

        public void Dispose()
        {
            // Stop lets the server end by its own path. Dispose then only removes the home.
            Run.Stop();
            Run.Dispose();
        }
    }

    /// <summary>
    /// Every class marked with this collection runs one at a time, since the fixed IPC port admits
    /// one server.
    /// </summary>
    [CollectionDefinition("Server program")]
    public class ServerProgramCollection { }

    [Collection("Server program")]
    public class P017ServerTests : IClassFixture<CreatedProfile>
    {
        private readonly CreatedProfile profile;

        /// <summary>
        /// Every test gets the same profile and server, so groups and peers pile up across tests
        /// ("Team", "Crew"). Each test must hold whatever order xUnit picks.
        /// </summary>
        public P017ServerTests(CreatedProfile profile)
        {
            this.profile = profile;
        }

        [Fact]
        public void CreatedProfile_GroupAndDocument_AreCreatedAndReadBackAsXObjects_WithTheirEvents()
        {
            RemoteServer s = profile.Server;
            Assert.True(File.Exists(Path.Combine(profile.Run.DataPath, "SEDB.sdf")));
            XPeer me = s.PeerService.GetLocalPeer();
            Assert.Equal("alice", me.Name);

            XGroup group = s.GroupService.CreateGroup("Team", "the team", XGroupType.Normal, new List<Guid> { me.Id }, me.Id, "", false, null, null);
            // Wait drops the events that came before GroupStateChanged, so the next Wait sees only
            // later ones.
            Assert.True(profile.Events.Wait(EventType.GroupStateChanged));
            // its folder stands in the data folder (the files' root)
            Assert.True(Directory.Exists(Path.Combine(profile.Run.DataPath, "files_node", "Team")));
            // The source file lives in the home, outside the data folder. AddDocument takes it by
            // path.
            string file = Path.Combine(profile.Run.Home, "Report.txt");
            File.WriteAllText(file, "first words");
            XDocument doc = s.FolderService.AddDocument(group.RootFolderId, file, "first", "");
            Assert.True(profile.Events.Wait(EventType.DocumentCreatedOrModified));

            Assert.Equal("Team", s.GroupService.LoadGroupById(group.Id).Name);
            // Assert.Single both checks that the root folder holds exactly one document and
            // returns it for the Id comparison.
            Assert.Equal(doc.Id, Assert.Single(s.FolderService.GetDocuments(group.RootFolderId)).Id);
            Assert.Equal("Report.txt", s.DocumentService.LoadDocumentById(doc.Id).Name);
        }

        [Fact]
        public void RevokedMember_IsListedAsRevoked_NotAsLeft()
        {
            RemoteServer s = profile.Server;
            XPeer me = s.PeerService.GetLocalPeer();
            XPeer bob = s.PeerService.CreatePeer("bob", "bob@example.test", "at home");
            XGroup group = s.GroupService.CreateGroup("Crew", "the crew", XGroupType.Normal, new List<Guid> { me.Id, bob.Id }, me.Id, "", false, null, null);
            s.GroupService.Revoke(bob.Id, group.Id, "gone");
            Assert.Equal(bob.Id, Assert.Single(s.GroupService.GetRevokedPeers(group.Id)).Id);
            Assert.Empty(s.GroupService.GetLeavedPeers(group.Id));
        }

        [Fact]
        public void Licence_IsRefused_TheServerWaitsForOne_AndTheTrialClockIsInvalid()
        {
            RemoteServer s = profile.Server;
            Assert.Equal(XValidationStatus.NoLicenseFile, s.LicenseService.Verify());
            Assert.False(s.LicenseService.InstallationCodeIsValid("ABCD-EFGH"));
            // Install's refusal surfaces as an exception whose message is the key
            // "License.InvalidCode".
            Assert.Equal("License.InvalidCode", Assert.ThrowsAny<Exception>(() => s.LicenseService.Install("ABCD-EFGH", null)).Message);

            // the client confirms the code: the licence state runs again and asks again
            profile.Events.Clear();
            // Clearing first ensures the event awaited next comes from this call, not from earlier
            // ones.
            s.LicenseService.ConfirmInstallationCode();
            Assert.True(profile.Events.Wait(EventType.EVT_USER_TRIAL_NERROR_INSTALL));
            // no install date (the installer writes it; this unsigned build could not read one)
            Assert.True(s.TimeBombManager.HasInvalidState);
            Assert.False(s.TimeBombManager.HasExpired);

            // a profile asked for out of turn changes nothing
            Guid me = s.PeerService.GetLocalPeer().Id;
            // The profile already exists, so this second CreateDatabase must leave the local
            // peer's Id unchanged.
            s.CreateDatabase("bob", "bob@example.test", "at home", profile.Run.DataPath, "pw2", false, false);
            Assert.Equal(me, s.PeerService.GetLocalPeer().Id);
        }
    }

    [Collection("Server program")]
    public class P017ServerStartTests
    {
        [Fact]
        public void SecondStart_WhileOneRuns_ExitsZero_AndTheFirstStopsAsTheAdminAsks()
        {
            // The using block kills the server even when an assert fails partway through.
            using (var run = new ServerRun())
            {
                var events = new Observer();
                run.Connect(events);
                Assert.True(events.Wait(EventType.WorkingDirectoryNotFound));

                // A second copy is started while the first still holds the IPC port. It is
                // expected to end with exit code 0.
                ProgramRunner.Result second = ProgramRunner.Run(Path.Combine("Server", "ZalreTix.exe"), "");
                Assert.Equal(0, second.ExitCode);

                Assert.Equal(1, run.Stop());
                // The observer was registered before the stop, so it gets ClientStopping as the
                // server goes down.
                Assert.True(events.Wait(EventType.ClientStopping));
            }
        }

        [Fact]
        public void AFailedCreation_AbortsTheStart_AndTheProgramEnds()
        {
            using (var run = new ServerRun())
            {
                var events = new Observer();
                RemoteServer s = run.Connect(events);
                Assert.True(events.Wait(EventType.WorkingDirectoryNotFound));

                // a peer needs a description
                Assert.ThrowsAny<Exception>(() => s.CreateDatabase("alice", "alice@example.test", "", run.DataPath, "pw", false, false));
                Assert.Equal(1, run.Stop());
                Assert.Contains("--Abort--> Stop", run.Output);
            }
        }

        [Fact]
        public void SavedProfile_IsRestoredInAnotherDataFolder_WithItsPeer()
        {
            // The profile file lives outside both homes, so it outlives the first run's Dispose
            // and can be read by the second server.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".profile");
            XPeer saved;
            using (var run = new ServerRun())
            {
                var created = new Observer();
                RemoteServer s = run.Connect(created);
                Assert.True(created.Wait(EventType.WorkingDirectoryNotFound), run.Output);
                s.CreateDatabase("alice", "alice@example.test", "at the office", run.DataPath, "pw", false, false);
                saved = s.PeerService.GetLocalPeer();
                s.PeerService.SaveProfile(file, "secret");
                Assert.Equal(1, run.Stop());
            }
            using (var run = new ServerRun())
            {
                var events = new Observer();
                RemoteServer s = run.Connect(events);
                // A wrong password must throw before the right one loads the peer.
                Assert.ThrowsAny<Exception>(() => s.LoadProfileFromFile(file, "wrong"));
                XPeer peer = s.LoadProfileFromFile(file, "secret");
                Assert.Equal(saved.Id, peer.Id);

                // The profile is restored into the second server's own fresh data folder. The same
                // peer Id then proves the restore.
                s.RestoreProfile(peer, run.DataPath, "pw");
                Assert.True(events.Wait(EventType.EVT_USER_TRIAL_NERROR_INSTALL), run.Output);
                Assert.Equal(saved.Id, s.PeerService.GetLocalPeer().Id);
                Assert.Equal(1, run.Stop());
            }
            File.Delete(file);
        }

        [Fact]
        public void Profile_WithoutItsStoredPassword_WaitsForIt_ThenWithoutALocalPeer_WaitsForAProfile()
        {
            // A database made with password "pw". Deleting SEDB.mdp removes the stored password,
            // so the server has to ask for it.
            string dir = P007DBProtectionTests.CreateDatabase("pw");
            File.Delete(Path.Combine(dir, "SEDB.mdp"));
            using (var run = new ServerRun(dir))
            {
                var events = new Observer();
                RemoteServer s = run.Connect(events);
                // a client registered before the state was reached is told the password was wrong
                Assert.True(events.Wait(EventType.PasswordRequired, EventType.WrongPassword), run.Output);
                // the services wait as well
                Assert.Throws<ZalreTix.Server.RemoteAccessNoReady>(() => s.PeerService.GetLocalPeer());

                s.ProposeStoragePassword("wrong");
                Assert.True(events.Wait(EventType.WrongPassword), run.Output);
                s.ProposeStoragePassword("pw");
                Assert.True(events.Wait(EventType.WorkingDirectoryNotFound), run.Output);
                // Once the right password is given, the server writes SEDB.mdp again.
                Assert.True(File.Exists(Path.Combine(dir, "SEDB.mdp")));

                Assert.Equal(1, run.Stop());
            }
        }
    }

    /// <summary>
    /// Relay and meeting point on free loopback ports; two peers named in their profile's settings to them:
    /// "alice" started as the desktop starts it (CoreHost wan) and "bob", the server's core as 021 starts
    /// it, behind its checks (ServerHost --wan).
    /// </summary>
    [Collection("Server program")]
    public class P017ServerWanTests
    {
        static Process Start(string exe, string arguments, string home, string workDir)
        {
            var psi = new ProcessStartInfo("mono", exe + " " + arguments)
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = workDir };
            psi.EnvironmentVariables["HOME"] = home;
            // Each process gets its own temp folder under its home, created here.
            psi.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(home, "tmp")).FullName;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        /// <summary>
        /// The caller starts reading before this wait, so a full pipe cannot stall the child. After
        /// 120 s the child is killed, which ends the stream so read.Result can return.
        /// </summary>
        static string Result(Process p, System.Threading.Tasks.Task<string> read)
        {
            if (!p.WaitForExit(120000))
                p.Kill();
            return read.Result.Replace("\r", "");
        }

        // each registers, each finds the other by name (a name nobody has finds none) and they link
        // through the relay: the server's networking starts with its peer monitor
        [Fact]
        public void DesktopAndServerPeers_RegisterFindEachOther_AndLinkThroughTheRelay()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p017wan" + Guid.NewGuid().ToString("N"));
            int mpPort = P038Peer.FreePort();
            // Port 0 lets the system choose the relay's port, which is then read back from
            // relay.Port. The meeting point gets a port from FreePort.
            RelayService.Relay relay = new RelayService.Relay(System.Net.IPAddress.Loopback, 0, RelayService.Relay.DefaultCertificate());
            MeetingPoint.Server mp = new MeetingPoint.Server(mpPort);
            relay.Start();
            mp.Start();
            try
            {
                // Both peers get the same settings naming the loopback relay and meeting point,
                // written into each one's data folder.
                string settings = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings><add key=\"Relay\" value=\"127.0.0.1:"
                    + relay.Port + "\"/><add key=\"MeetingPoint\" value=\"http://127.0.0.1:" + mpPort + "/track/MP3.php\"/></appSettings></configuration>";
                string alice = Directory.CreateDirectory(Path.Combine(dir, "alice", "data")).FullName;
                string bob = Directory.CreateDirectory(Path.Combine(dir, "bob", "data")).FullName;
                File.WriteAllText(Path.Combine(alice, "zalreTix.exe.user.config"), settings);
                File.WriteAllText(Path.Combine(bob, "zalreTix.exe.user.config"), settings);
                // Alice is told to look for bob, and the server peer is told to look for alice.
                // Both get the same shared dir argument.
                Process desktop = Start("CoreHost.exe", "\"" + alice + "\" wan bob \"" + dir + "\"", Path.Combine(dir, "alice"), ProgramRunner.OutDir);
                Process server = Start("ServerHost.exe", "\"" + Path.Combine(dir, "bob") + "\" --wan alice \"" + dir + "\"", Path.Combine(dir, "bob"), Path.Combine(ProgramRunner.OutDir, "Server"));
                var desktopOutput = desktop.StandardOutput.ReadToEndAsync();
                var serverOutput = server.StandardOutput.ReadToEndAsync();
                // Both outputs are read at once since the processes started, so waiting for them
                // in turn does not block either.
                string desktopResult = Result(desktop, desktopOutput), serverResult = Result(server, serverOutput);
                Assert.Contains("\nRESULT registered|relay True|status True|found bob|nobody 0|linked\n", desktopResult);
                Assert.Contains("\nRESULT registered|relay True|status True|found alice|nobody 0|linked\n", serverResult);
            }
            finally
            {
                // The finally block stops both services even when a process hangs or an assert
                // fails.
                mp.Stop();
                relay.Stop();
            }
        }

        // ServerHost --peer: a second peer (P2PHost) linked on 127.0.0.1 and member of Team; the line said as the
        // client's conference says it reaches it (sent to each peer of the conference, pushed by the server's core on
        // the profile's first run), and the member online is offered, as the group's conference view reads it
        [Fact]
        public void ConferenceLine_ReachesTheOtherMember_OfferedOnline()
        {
            // An empty option string runs the conference case. The message case appends "
            // message", whose leading space parts it from the quoted line.
            string result = PeerRun("");
            Assert.Contains("RESULT a b up True\n", result);
            Assert.Contains("\nRESULT b linked|conf:hello b from a\n", result);
        }

        // the same peer b, accepted: the contacts' list and Team's members offer it a message (the core's accepted
        // flag under the names the client reads), and the line sent as their message box sends it reaches b
        [Fact]
        public void ContactMessage_OfferedToTheAcceptedMember_ReachesIt()
        {
            string result = PeerRun(" message");
            Assert.Contains("RESULT a b message True\n", result);
            Assert.Contains("\nRESULT b linked|peer:hello b from a\n", result);
        }

        static string PeerRun(string options)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p017peer" + Guid.NewGuid().ToString("N"))).FullName;
            Process server = Start("ServerHost.exe", "\"" + dir + "\" --peer \"hello b\"" + options, dir, Path.Combine(ProgramRunner.OutDir, "Server"));
            return Result(server, server.StandardOutput.ReadToEndAsync());
        }
    }
}
