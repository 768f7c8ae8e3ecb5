using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Com.EltaNex.Common.P2P;
using MonoTorrent.Client;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>
    /// Two peers, two processes (out/P2PHost.exe starts the second): each starts the core and its
    /// networking (002's SynchroManager, SEP2PConnectionManager, the file-share engine) on a free port
    /// of 127.0.0.1; A meets B through PeerMonitor and dials it.
    /// </summary>
    public class P002P2PTests
    {
        /// <summary>Runs a scenario; gives each peer's RESULT line ("a" and "b").</summary>
        static Dictionary<string, string> Run(string scenario)
        {
            string dir = Path.Combine(Path.GetTempPath(), "p2p" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var r = ProgramRunner.Run("P2PHost.exe", "\"" + dir + "\" " + scenario, 90000);
            var res = new Dictionary<string, string>();
            foreach (string line in r.Output.Split('\n'))
                if (line.StartsWith("RESULT "))
                    res[line.Substring(7, 1)] = line.Substring(9).Trim();
            Assert.True(res.Count == 2, r.Output);
            return res;
        }

        [Fact]
        public void DirectLink_HandshakeAndIdentityCheck_SyncExchangesGroups()
        {
            var res = Run("sync");
            string[] a = res["a"].Split('|'), b = res["b"].Split('|');
            Assert.Equal("linked", a[0]);
            Assert.Equal("linked", b[0]);
            // A's group list went to B on the link (the "Let" step after the identity check)
            Assert.NotEqual("", a[1]);
            Assert.Equal(a[1], b[2]);
        }

        [Fact]
        public void Download_ContentSharedByTheOtherPeer_SameHash()
        {
            Assert.Equal("linked|complete|same hash", Run("download")["a"]);
        }

        [Fact]
        public void PeerNotRegisteredForSync_WrongInfoHash_IsRefused()
        {
            var res = Run("wronghash");
            Assert.Equal("no link", res["a"]);
            Assert.Equal("no link", res["b"]);
        }

        /// <summary>A message as the peer reads it off the wire.</summary>
        static IdentityCheckMessage Wire(IdentityCheckMessage m)
        {
            byte[] b = new byte[m.ByteLength + 4];
            m.Encode(b, 0);
            IdentityCheckMessage r = new IdentityCheckMessage();
            r.Decode(b, 5, b.Length - 5);
            return r;
        }

        [Fact]
        public void IdentityCheck_OnlyTheAnswerToOurChallengeValidates()
        {
            PeerConnectionID link = new PeerConnectionID(new Peer("", "127.0.0.1:2000"));
            IdentityCheckMessage mine = new IdentityCheckMessage("127.0.0.1:1000");
            IdentityCheckMessage answer = Wire(Wire(mine).GetResponse(link));
            IdentityCheckMessage otherAnswer = Wire(Wire(new IdentityCheckMessage("127.0.0.1:1000")).GetResponse(link));
            Assert.False(mine.Validate(otherAnswer));
            Assert.True(mine.Validate(answer));
        }

        [Fact]
        public void LinkKey_GivesBackItsPeer_AnotherKeyIsRefused()
        {
            Guid pid = Guid.NewGuid();
            Assert.Equal(pid, PeerConnection.GetPeerId(PeerConnection.GetInfoHash(pid)));
            Assert.Throws<ArgumentException>(() => PeerConnection.GetPeerId(new byte[20]));
        }

        [Fact]
        public void RelayLink_EachReceive_EndsWithItsOwnCount()
        {
            // a relayed link's receive completes at once: its callback runs on the thread pool
            Type t = typeof(PeerConnection).Assembly.GetType("MonoTorrent.Client.Encryption.RelayConnection");
            object link = Activator.CreateInstance(t, new object[] { Guid.NewGuid(), 0, null });
            MethodInfo begin = t.GetMethod("BeginReceive", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo end = t.GetMethod("EndReceive", BindingFlags.Instance | BindingFlags.NonPublic);
            PeerConnectionID id = new PeerConnectionID(new Peer("", "127.0.0.1:2000"));
            for (int count = 1; count <= 200; count++)
            {
                int got = -1;
                using (ManualResetEvent done = new ManualResetEvent(false))
                {
                    AsyncCallback received = r => { got = (int)end.Invoke(link, new object[] { r, null }); done.Set(); };
                    begin.Invoke(link, new object[] { new byte[200], 0, count, SocketFlags.None, received, id, null });
                    Assert.True(done.WaitOne(5000));
                }
                Assert.Equal(count, got);
            }
        }

        [Fact]
        public void ContentInfoHash_SameOnBothPeers_OtherForAnotherSignature()
        {
            Guid g = Guid.NewGuid(), c = Guid.NewGuid();
            // the holder's properties, and the same as the other peer reads them from an announce
            var mine = new Dictionary<string, object> { { "brid", Guid.Empty }, { "rsize", 50000 }, { "rsign", "s1" } };
            var announced = new Dictionary<string, object> { { "rsign", "s1" }, { "rsize", 50000L }, { "brid", Guid.Empty.ToString() } };
            Assert.Equal(SETorrent.GetInfoHash(g, c, mine), SETorrent.GetInfoHash(g, c, announced));
            announced["rsign"] = "s2";
            Assert.NotEqual(SETorrent.GetInfoHash(g, c, mine), SETorrent.GetInfoHash(g, c, announced));
        }
    }
}
