/*
 * Runs relay client peers in separate application domains, because the client keeps one instance
 * per domain, against a relay or meeting point started in the test process on the loopback
 * address. Each test starts its server, creates peers through P038Peer.Create, which writes the
 * relay and meeting point settings and calls Init, and then drives the peers through calls into
 * their domains. Event handlers collect received frames and not-available notices into locked
 * collections, and the waiting methods poll those collections with Monitor.Wait. Dispose stops
 * every peer and then unloads every domain, ignoring exceptions so the remaining ones are still
 * handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Relay;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>A peer in its own application domain (RalsaTix is one per domain).</summary>
    public class P038Peer : MarshalByRefObject
    {
        /// <summary>
        /// Texts of received frames as "sender:text", appended by the MessageReceived handler; the
        /// list is both the lock and the object Received waits on.
        /// </summary>
        readonly List<string> received = new List<string>();
        /// <summary>
        /// Frame text for each destination the relay reported as not available; a second report for
        /// the same id overwrites the first.
        /// </summary>
        readonly Dictionary<Guid, string> notAvailable = new Dictionary<Guid, string>();
        int receiveErrors;

        /// <summary>A program folder whose settings point the relay and meeting point at 127.0.0.1.</summary>
        public static P038Peer Create(List<AppDomain> domains, int relayPort, int meetingPointPort)
        {
            // The settings fragment goes to P031Peer.Create together with the domain list; Init
            // must then run inside the peer's domain before Connect or the registration methods
            // are used.
            P038Peer p = P031Peer.Create<P038Peer>(domains, "<add key=\"Relay\" value=\"127.0.0.1:" + relayPort + "\"/>"
                + "<add key=\"MeetingPoint\" value=\"http://127.0.0.1:" + meetingPointPort + "/track/MP3.php\"/>");
            p.Init();
            return p;
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port; the listener is stopped at once, so the
            // port is free again, though nothing reserves it until the caller binds it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Set by Init; other peers pass it to Connect and Send as the destination.
        /// </summary>
        public Guid Id;

        public void Init()
        {
            // The folder path comes from the domain's "dir" data slot, so Init only works in a
            // domain that carries it.
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            Id = Guid.NewGuid();
            // Data.PeerId is set before configuration and PeerMonitor are initialised, and
            // PeerMonitor.Init gets the same id.
            Data.PeerId = Id;
            AConfigStorage.Init("XML", Path.Combine(dir, "settings.xml"));
            Initializer.Init(AConfigStorage.Get());
            PeerMonitor.Init(Id);
        }

        /// <summary>What the synchronization manager does (002 SynchroManager.Init and Start).</summary>
        public void Connect(Guid other)
        {
            PeerMonitor.MonitorPeer(other);
            // The handlers are attached before InitConnection and Start, so frames arriving right
            // after the connection still reach the lists; each call to Connect adds another pair.
            RalsaTix.MessageReceived += (s, e) =>
            {
                // PulseAll wakes a waiting Received, which then rechecks its count.
                lock (received) { received.Add(e.From + ":" + Encoding.UTF8.GetString(e.Message, 0, e.Length)); Monitor.PulseAll(received); }
            };
            RalsaTix.DestinationNotAvailable += (s, e) =>
            {
                lock (notAvailable) { notAvailable[e.IdDestination] = Encoding.UTF8.GetString(e.Message); Monitor.PulseAll(notAvailable); }
            };
            RalsaTix.InitConnection(Data.PeerId);
            // Takes the first relay PeerMonitor reports; an empty list makes the indexer throw.
            List<RelayServer> relays = PeerMonitor.RelayLocation;
            RalsaTix.SetParam(relays[0]);
            Thread.Sleep(300); // Init and Start are two steps of the program's start
            RalsaTix.Start();
        }

        public bool WaitConnected(int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            // Polls every 100 ms, and the final read decides the result, so a connection made
            // right at the deadline still counts.
            while (!RalsaTix.IsConnectedToRelay && DateTime.Now < end)
                Thread.Sleep(100);
            return RalsaTix.IsConnectedToRelay;
        }

        public bool Send(Guid to, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            // Returns what BeginSendTo reports on starting the send; with no callback, delivery is
            // only seen through the receiving peer's Received.
            return RalsaTix.Instance.BeginSendTo(b, 0, b.Length, to, null, null);
        }

        public string[] Received(int count, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (received)
            {
                // Monitor.Wait releases the lock and returns on a PulseAll or after 100 ms, so the
                // deadline is rechecked at least that often; on timeout the frames so far are
                // returned, which may be fewer than count.
                while (received.Count < count && DateTime.Now < end)
                    Monitor.Wait(received, 100);
                return received.ToArray();
            }
        }

        /// <summary>The text of the frame the relay returned for the peer, or null.</summary>
        public string WaitNotAvailable(Guid id, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (notAvailable)
            {
                while (!notAvailable.ContainsKey(id) && DateTime.Now < end)
                    Monitor.Wait(notAvailable, 100);
                return notAvailable.ContainsKey(id) ? notAvailable[id] : null;
            }
        }

        /// <summary>
        /// Connect's state change once the relay's acceptance has already come in (the order a quick relay
        /// gives), then the receive errors until the acceptance timer (10 s) is past.
        /// </summary>
        public int ReceiveErrorsWhenAcceptedFirst()
        {
            RalsaTix.ErrorReceving += (s, e) => Interlocked.Increment(ref receiveErrors);
            // The private UpdateState(RelayState, bool) is looked up by reflection and called with
            // Communication, as though Connect's state change came after the relay's acceptance;
            // if that signature changes, GetMethod returns null and Invoke throws.
            typeof(RalsaTix).GetMethod("UpdateState", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(RelayState), typeof(bool) }, null)
                .Invoke(RalsaTix.Instance, new object[] { RelayState.Communication, true });
            // 11 s is one second past the 10 s acceptance timer, so any receive error that timer
            // causes has already been counted.
            Thread.Sleep(11000);
            return receiveErrors;
        }

        public bool RegisterAndCheck()
        {
            RalsaTix.InitConnection(Data.PeerId); // registers the relay manager PeerMonitor asks through
            // Passes only when the registration succeeds and the meeting point then reports Id as
            // registered.
            return PeerMonitor.RegisterOnWAN("Ann", "ann@example.org", "tester", "key") && PeerMonitor.IsRegisterOnWeb(Id) == true;
        }

        /// <summary>A registration where no meeting point answers throws the error it keeps.</summary>
        public bool RegistrationFailureIsReported()
        {
            RalsaTix.InitConnection(Data.PeerId);
            try { PeerMonitor.RegisterOnWAN("Ann", "ann@example.org", "tester", "key"); }
            catch (Exception e) { return e == PeerMonitor.LastError; }
            return false;
        }

        public void Stop()
        {
            RalsaTix.Stop();
        }
    }

    public class P038RelayTests : IDisposable
    {
        readonly List<AppDomain> domains = new List<AppDomain>();
        readonly List<P038Peer> peers = new List<P038Peer>();

        P038Peer Peer(int relayPort, int meetingPointPort)
        {
            P038Peer p = P038Peer.Create(domains, relayPort, meetingPointPort);
            peers.Add(p);
            return p;
        }

        public void Dispose()
        {
            // Peers are stopped before their domains are unloaded, since Stop is a call into the
            // domain.
            foreach (P038Peer p in peers)
                try { p.Stop(); } catch { }
            foreach (AppDomain d in domains)
                try { AppDomain.Unload(d); } catch { }
        }

        [Fact]
        public void TwoPeersExchangeThroughTheRelayOverTls()
        {
            // Port 0 lets the relay choose a free port, which is read back through relay.Port.
            RelayService.Relay relay = new RelayService.Relay(IPAddress.Loopback, 0, RelayService.Relay.DefaultCertificate());
            relay.Start();
            try
            {
                // Tests pass 1 as the port of the server they don't use.
                P038Peer a = Peer(relay.Port, 1), b = Peer(relay.Port, 1);
                // Both peers connect before either one waits, so the two connections are set up
                // together.
                a.Connect(b.Id);
                b.Connect(a.Id);
                Assert.True(a.WaitConnected(20000));
                Assert.True(b.WaitConnected(20000));

                Assert.True(a.Send(b.Id, "hello B"));
                // The expected text is the sender's id, a colon and the message, as the
                // MessageReceived handler builds it.
                Assert.Equal(new[] { a.Id + ":hello B" }, b.Received(1, 10000));
            }
            finally { relay.Stop(); }
        }

        [Fact]
        public void FrameForAnAbsentPeerComesBackAsNotAvailable_AcceptanceBeforeConnectsStateChangeKeepsTheStream()
        {
            RelayService.Relay relay = new RelayService.Relay(IPAddress.Loopback, 0, RelayService.Relay.DefaultCertificate());
            relay.Start();
            try
            {
                P038Peer a = Peer(relay.Port, 1);
                // Monitors a random id that never connects, since only the link to the relay
                // matters here.
                a.Connect(Guid.NewGuid());
                Assert.True(a.WaitConnected(20000));
                Guid absent = Guid.NewGuid(), other = Guid.NewGuid();
                Assert.True(a.Send(absent, "anyone?"));
                // A second, longer frame right after the first checks that each frame comes back
                // whole.
                Assert.True(a.Send(other, "a longer second frame"));
                Assert.Equal("anyone?", a.WaitNotAvailable(absent, 5000));
                Assert.Equal("a longer second frame", a.WaitNotAvailable(other, 5000));
                // Runs last because it blocks for 11 s.
                Assert.Equal(0, a.ReceiveErrorsWhenAcceptedFirst());
            }
            finally { relay.Stop(); }
        }

        /// <summary>
        /// The relay's certificate must chain to the embedded test CA and carry the relay's name:
        /// a self-signed one under that name and the CA's meeting point certificate are refused.
        /// </summary>
        [Fact]
        public void RelayWithAnotherCertificateIsRefused()
        {
            // The certificate files sit in a data folder two levels above the test assembly.
            string data = Path.Combine(Path.GetDirectoryName(typeof(P038RelayTests).Assembly.Location), "..", "..", "data");
            RelayService.Relay rogue = new RelayService.Relay(IPAddress.Loopback, 0, new X509Certificate2(Path.Combine(data, "P038rogue.pfx"), ""));
            RelayService.Relay wrongName = new RelayService.Relay(IPAddress.Loopback, 0, new X509Certificate2(Path.Combine(data, "P038wrongname.pfx"), ""));
            rogue.Start();
            wrongName.Start();
            try
            {
                P038Peer a = Peer(rogue.Port, 1), b = Peer(wrongName.Port, 1);
                a.Connect(Guid.NewGuid());
                b.Connect(Guid.NewGuid());
                Assert.False(a.WaitConnected(3000));
                // b gets only 100 ms because it has been trying since a's 3 s wait began.
                Assert.False(b.WaitConnected(100));
            }
            finally { rogue.Stop(); wrongName.Stop(); }
        }

        [Fact]
        public void MeetingPointRegistersThePeer()
        {
            // The meeting point server needs a port up front, so one is chosen here and given to
            // both the server and the peer's settings.
            int port = P038Peer.FreePort();
            MeetingPoint.Server mp = new MeetingPoint.Server(port);
            mp.Start();
            try
            {
                Assert.True(Peer(1, port).RegisterAndCheck());
            }
            finally { mp.Stop(); }
        }

        [Fact]
        public void UnreachableMeetingPoint_FailsTheRegistration()
        {
            // A free port with no server started gives a meeting point URL that nothing answers.
            Assert.True(Peer(1, P038Peer.FreePort()).RegistrationFailureIsReported());
        }
    }
}
