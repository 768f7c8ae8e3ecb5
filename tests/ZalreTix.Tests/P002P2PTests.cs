using System;
using System.Collections.Generic;
using System.IO;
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
    }
}
