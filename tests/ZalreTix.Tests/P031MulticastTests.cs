/*
 * Tests multicast remoting between peers that each live in their own application domain. A
 * receiving peer publishes a P031Board skeleton on a random multicast group and port, and a
 * sending peer registers a stub and calls it through proxies. Board calls append to a per-domain
 * static list, which the tests poll through Posts. Start must run on a peer before Post, Feed or
 * Disconnect. Some tests capture the group's datagrams with a separate socket and then hand them
 * to the receiver through Feed, with one fragment dropped or one byte corrupted. Dispose stops
 * each peer's message processor and unloads its domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.MRemoting;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>Published over multicast remoting (032) by the receiving peer; keeps the calls.</summary>
    public class P031Board : MarshalByRefObject
    {
        /// <summary>
        /// Static fields are per application domain, so each peer has its own list; entries read
        /// "n:text" and the list doubles as the monitor that Posts waits on.
        /// </summary>
        internal static readonly List<string> Posts = new List<string>();

        [OneWay]
        public void Post(int n, string text)
        {
            // PulseAll wakes a waiting Posts call so it rechecks the count at once instead of
            // sitting out its 100 ms wait.
            lock (Posts) { Posts.Add(n + ":" + text); Monitor.PulseAll(Posts); }
        }

        /// <summary>A call handing on a delegate (whose method it names).</summary>
        [OneWay]
        public void Pin(int n, EventHandler done)
        {
            // Would record "n+1:Pinned"; the test that sends it expects only "3:board", so any
            // delivery of this call fails that test.
            Post(n, done.Method.Name);
        }

        /// <summary>
        /// The method named by the delegate that PostToAndPin hands on; its body is empty.
        /// </summary>
        public static void Pinned(object sender, EventArgs e) { }
    }

    /// <summary>Lets each message of another peer through once (the object space's part).</summary>
    class P031Interact : IMessageProcessorInteract
    {
        /// <summary>
        /// Message ids marked and not yet allowed; every access holds the lock on the set.
        /// </summary>
        readonly HashSet<Guid> marked = new HashSet<Guid>();
        /// <summary>
        /// Data.PeerId is set by Start, so a peer takes no message that carries its own peer id.
        /// </summary>
        public bool CanProcessMessage(MessageHeader mh) { return mh.FromPeerID != Data.PeerId; }
        public bool IsAlreadyReceived(Guid mid) { lock (marked) return marked.Contains(mid); }
        public bool IsMessageMarked(Guid mid) { lock (marked) return marked.Contains(mid); }
        public void AllowMessage(Guid mid) { lock (marked) marked.Remove(mid); }
        public void MarkMessage(Guid mid) { lock (marked) marked.Add(mid); }
    }

    /// <summary>A peer in its own application domain (the message processor is one per domain).</summary>
    public class P031Peer : MarshalByRefObject
    {
        /// <summary>
        /// Every domain creates the same arrays, and Start adds them for the group id, so a
        /// receiver can decrypt what a sender encrypts for that group.
        /// </summary>
        public static readonly byte[] Key = new byte[32], IV = new byte[16];

        /// <summary>A new domain started as a program of a folder holding ZalreTix.exe.config.</summary>
        public static T Create<T>(List<AppDomain> domains, string appSettings = "") where T : MarshalByRefObject
        {
            string dir = FreshDomain.ProgramDir(appSettings);
            // The new domain reuses the current setup information, so it resolves the same
            // assemblies as the test domain.
            AppDomain d = AppDomain.CreateDomain("peer", null, AppDomain.CurrentDomain.SetupInformation);
            domains.Add(d);
            // The copy overwrites any earlier one, and SyncGAC.exe runs in the new domain before
            // the peer object is created there.
            File.Copy(Path.Combine(ProgramRunner.OutDir, "SyncGAC.exe"), Path.Combine(dir, "SyncGAC.exe"), true);
            d.ExecuteAssembly(Path.Combine(dir, "SyncGAC.exe"));
            d.SetData("dir", dir);
            // T derives from MarshalByRefObject, so the caller gets a proxy and every call on it
            // runs inside the new domain.
            return (T)d.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>
        /// Binding to port 0 lets the system choose a free UDP port; disposing the socket releases
        /// it for the peers to bind.
        /// </summary>
        public static int FreePort()
        {
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Bind(new IPEndPoint(IPAddress.Any, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        public static string RandomGroup()
        {
            Random r = new Random();
            return "239.255." + r.Next(1, 255) + "." + r.Next(1, 255);
        }

        /// <summary>
        /// Set by Start; Disconnect before Start throws a NullReferenceException.
        /// </summary>
        NetworkChannel Channel;
        string GroupUrl;

        /// <summary>A disconnected channel (trial mode) drops what arrives.</summary>
        public void Disconnect(bool disconnected)
        {
            Channel.Disconnected = disconnected;
        }

        /// <summary>The object space's start: channel, multicast remoting, the board published or used.</summary>
        public void Start(string group, int port, Guid pid, Guid gid, bool publish)
        {
            Data.PeerId = pid;
            GroupUrl = "mrem://" + group + ":" + port + "/";
            Data.IncomingDirectoryPath = Path.GetTempPath();
            AbstractCryptoManager.GetManager().AddGroup(gid, Key, IV);
            Channel = new NetworkChannel(false);
            Channel.MulticastGroupIP = IPAddress.Parse(group);
            Channel.MulticastGroupPort = port;
            Channel.Init();
            MRemotingManagement.Init(new P031Interact(), Channel);
            // Publishing hosts one singleton board for the group; otherwise the stub makes a newly
            // created P031Board a proxy to the group.
            if (publish)
                MRemotingManagement.RegisterSkeleton("P031Board", typeof(P031Board), WellKnownObjectMode.Singleton);
            else
                MRemotingManagement.RegisterStub("P031Board", typeof(P031Board));
            MRemotingManagement.ServerStart();
        }

        public void Post(Guid gid, int n, string text)
        {
            // Every call gets a fresh message id, and the group id must be the one whose key Start
            // added.
            ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, Data.PeerId, Guid.Empty);
            // a proxy to the group (RegisterStub); created by reflection, as Mono's JIT would call
            // a method of a fresh 'new' object directly
            P031Board board = (P031Board)Activator.CreateInstance(typeof(P031Board));
            // Post is one-way, so this returns without waiting for the receiver.
            board.Post(n, text);
        }

        /// <summary>A board published to this process's own clients (as a server publishes its objects), not for the group.</summary>
        public void PublishLocally(string uri)
        {
            // Registered with .NET remoting in this domain only, not through MRemotingManagement;
            // the test expects a group call to this URI not to arrive.
            RemotingServices.Marshal(new P031Board(), uri);
        }

        /// <summary>A post to the group's object at that URI, then a pin handing on a delegate to its board.</summary>
        public void PostToAndPin(Guid gid, string uri, int n, string text)
        {
            // Each of the two calls gets its own header, so they go out as separate messages.
            ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, Data.PeerId, Guid.Empty);
            ((P031Board)Activator.GetObject(typeof(P031Board), GroupUrl + uri)).Post(n, text);
            ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, Data.PeerId, Guid.Empty);
            ((P031Board)Activator.CreateInstance(typeof(P031Board))).Pin(n + 1, P031Board.Pinned);
        }

        /// <summary>
        /// Returns a snapshot once the list holds count entries or the time runs out, so it may be
        /// shorter than count; Monitor.Wait releases the lock, which lets Post add entries.
        /// </summary>
        public string[] Posts(int count, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (P031Board.Posts)
            {
                while (P031Board.Posts.Count < count && DateTime.Now < end)
                    Monitor.Wait(P031Board.Posts, 100);
                return P031Board.Posts.ToArray();
            }
        }

        /// <summary>A datagram as the channel's receive thread hands it on.</summary>
        public void Feed(byte[] datagram)
        {
            // The datagram skips the channel's socket, so it reaches the processor even when the
            // receiver listens on another group or port.
            MulticastPacket p = new MulticastPacket();
            p.Data = datagram;
            p.From = new IPEndPoint(IPAddress.Loopback, 9);
            ((IMessageProcessor)MessageProcessorServiceSingleton.Get()).Process(p);
        }

        public void Stop()
        {
            MessageProcessorServiceSingleton.Get().Close();
        }
    }

    public class P031MulticastTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own domains, peers and
        /// group id.
        /// </summary>
        readonly List<AppDomain> domains = new List<AppDomain>();
        readonly List<P031Peer> peers = new List<P031Peer>();
        readonly Guid gid = Guid.NewGuid();

        P031Peer Peer(string group, int port, bool publish)
        {
            P031Peer p = P031Peer.Create<P031Peer>(domains);
            p.Start(group, port, Guid.NewGuid(), gid, publish);
            peers.Add(p);
            return p;
        }

        public void Dispose()
        {
            // Peers stop before their domains unload, and every failure is swallowed so one
            // failure keeps no other domain loaded.
            foreach (P031Peer p in peers)
                try { p.Stop(); } catch { }
            foreach (AppDomain d in domains)
                try { AppDomain.Unload(d); } catch { }
        }

        [Fact]
        public void GroupCallsArriveWholeAndInOrder()
        {
            string group = P031Peer.RandomGroup();
            int port = P031Peer.FreePort();
            P031Peer receiver = Peer(group, port, true);
            P031Peer sender = Peer(group, port, false);

            // 20,003 characters in all.
            string big = new string('x', 20000) + "end"; // about 20 fragments
            sender.Post(gid, 1, "first");
            sender.Post(gid, 2, big);
            sender.Post(gid, 3, "last");

            // Array equality compares element by element, so this checks the order of arrival as
            // well as each text.
            Assert.Equal(new[] { "1:first", "2:" + big, "3:last" }, receiver.Posts(3, 20000));
        }

        [Fact]
        public void OnlyTheGroupsObjectsTakeCalls_WithTheirArgumentsByValue()
        {
            string group = P031Peer.RandomGroup();
            int port = P031Peer.FreePort();
            P031Peer receiver = Peer(group, port, true);
            receiver.PublishLocally("P031Desk");
            P031Peer sender = Peer(group, port, false);

            // the receiver's own clients' desk and a delegate: refused; the board's post after them arrives
            sender.PostToAndPin(gid, "P031Desk", 1, "desk");
            sender.Post(gid, 3, "board");
            // Three are asked for while one is expected, so the wait runs the full 5 seconds,
            // leaving any refused call time to show up.
            Assert.Equal(new[] { "3:board" }, receiver.Posts(3, 5000));
        }

        /// <summary>
        /// ReuseAddress lets the tap share the peers' port, and joining the group lets it see every
        /// datagram sent to it.
        /// </summary>
        static Socket Tap(string group, int port)
        {
            Socket tap = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            tap.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            tap.Bind(new IPEndPoint(IPAddress.Any, port));
            tap.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(group)));
            return tap;
        }

        /// <summary>
        /// The first receive waits up to 10 s and each later one only quietMs; the timeout's
        /// SocketException ends the loop, and the datagrams are returned in arrival order.
        /// </summary>
        static List<byte[]> Capture(Socket tap, int quietMs)
        {
            List<byte[]> l = new List<byte[]>();
            byte[] buf = new byte[65536];
            tap.ReceiveTimeout = 10000;
            try
            {
                for (; ; )
                {
                    int n = tap.Receive(buf);
                    byte[] d = new byte[n];
                    Array.Copy(buf, d, n);
                    l.Add(d);
                    tap.ReceiveTimeout = quietMs;
                }
            }
            catch (SocketException) { }
            return l;
        }

        [Fact]
        public void LostFragmentIsAskedForAndResent()
        {
            string group = P031Peer.RandomGroup();
            int port = P031Peer.FreePort();
            using (Socket tap = Tap(group, port))
            {
                P031Peer receiver = Peer(group, port, true);
                P031Peer sender = Peer(group, port, false);

                // The disconnected receiver drops the first transmission, so only the tap keeps
                // the fragments.
                receiver.Disconnect(true);
                string text = new string('y', 5000);
                sender.Post(gid, 1, text);
                List<byte[]> fragments = Capture(tap, 1000);
                // Reconnected before feeding, so that what comes back over the channel after the
                // request is not dropped.
                receiver.Disconnect(false);
                // At least three fragments, so that a dropped one leaves fragments on both sides
                // of it.
                Assert.True(fragments.Count > 2);

                // fragment 1 is lost; the receiver asks the sender for it
                foreach (byte[] f in fragments)
                    if (BitConverter.ToInt32(f, 105) != 1)
                        receiver.Feed(f);
                Assert.Equal(new[] { "1:" + text }, receiver.Posts(1, 15000));
            }
        }

        [Fact]
        public void CorruptedFragmentIsRefused()
        {
            string group = P031Peer.RandomGroup();
            int port = P031Peer.FreePort();
            using (Socket tap = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                tap.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                tap.Bind(new IPEndPoint(IPAddress.Any, port));
                tap.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(group)));
                tap.ReceiveTimeout = 10000;
                // the receiver listens elsewhere: it gets the fragment only from Feed
                P031Peer receiver = Peer(P031Peer.RandomGroup(), P031Peer.FreePort(), true);
                P031Peer sender = Peer(group, port, false);

                sender.Post(gid, 1, "secret");
                byte[] buf = new byte[65536];
                int n = tap.Receive(buf);
                byte[] datagram = new byte[n];
                Array.Copy(buf, datagram, n);

                // A clone, so the untouched datagram stays available for the second feed.
                byte[] corrupted = (byte[])datagram.Clone();
                corrupted[110 + 2 + 8] ^= 0x55; // inside the encrypted fragment
                receiver.Feed(corrupted);
                // Nothing may arrive within 1.5 seconds of the corrupted copy.
                Assert.Empty(receiver.Posts(1, 1500));

                // The same datagram left unchanged is then delivered, which shows that only the
                // altered byte caused the refusal.
                receiver.Feed(datagram);
                Assert.Equal(new[] { "1:secret" }, receiver.Posts(1, 5000));
            }
        }
    }
}
