using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Com.DrareNor.Network.Message;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.FileTransfer.Handler;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.MRemoting;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>A peer in its own domain with the object space's network start (045 VirtualSpaceManager.Init).</summary>
    public class P024Peer : MarshalByRefObject
    {
        IFileTransferService fts;
        string received;

        public void Start(string group, int port, Guid pid, Guid gid)
        {
            Data.PeerId = pid;
            // Both peers add the same key and IV under the same group id.
            AbstractCryptoManager.GetManager().AddGroup(gid, P031Peer.Key, P031Peer.IV);
            NetworkChannel channel = new NetworkChannel(false);
            channel.MulticastGroupIP = IPAddress.Parse(group);
            channel.MulticastGroupPort = port;
            channel.Init();
            MRemotingManagement.Init(new P031Interact(), channel);
            MRemotingManagement.ServerStart();
            DirectoryInfo incoming = Directory.CreateDirectory(Path.Combine((string)AppDomain.CurrentDomain.GetData("dir"), "incoming"));
            fts = FileTransferServiceSingleton.Init(MRemotingManagement.Channel, incoming);
            // The handler runs off the test thread. It sets the result under the lock and pulses
            // so that Received wakes up.
            fts.FileTransferCompleted += (mid, msg) =>
            {
                lock (this)
                {
                    Stream s = msg.InnerStream;
                    // Rewinding first makes the hash cover the whole content wherever the stream
                    // was left.
                    s.Seek(0, SeekOrigin.Begin);
                    using (MD5 md5 = MD5.Create()) received = mid + ":" + BitConverter.ToString(md5.ComputeHash(s));
                    Monitor.PulseAll(this);
                }
            };
        }

        public void SendFile(Guid mid, Guid gid, byte[] content)
        {
            fts.SendFile(mid, Guid.NewGuid(), gid, Guid.Empty, new MemoryStream(content), null);
        }

        public string Received(int timeoutMs)
        {
            lock (this)
            {
                // It waits only while nothing has arrived, because a pulse sent before the wait
                // would be lost. If time runs out it returns null.
                if (received == null) Monitor.Wait(this, timeoutMs);
                return received;
            }
        }

        public void Stop()
        {
            fts.Dispose();
            Com.EltaNex.Common.MessageProcessor.MessageProcessorServiceSingleton.Get().Close();
        }
    }

    public class P024FileTransferTests : IDisposable
    {
        readonly List<AppDomain> domains = new List<AppDomain>();
        readonly List<P024Peer> peers = new List<P024Peer>();

        /// <summary>
        /// Peers are stopped before their domains are unloaded. Exceptions are swallowed so that
        /// one failing peer does not keep the rest from cleanup.
        /// </summary>
        public void Dispose()
        {
            foreach (P024Peer p in peers)
                try { p.Stop(); } catch { }
            foreach (AppDomain d in domains)
                try { AppDomain.Unload(d); } catch { }
        }

        [Fact]
        public void FileArrivesWithTheSameHash()
        {
            string group = P031Peer.RandomGroup();
            int port = P031Peer.FreePort();
            Guid gid = Guid.NewGuid(), mid = Guid.NewGuid();
            P024Peer receiver = P031Peer.Create<P024Peer>(domains), sender = P031Peer.Create<P024Peer>(domains);
            peers.Add(receiver);
            peers.Add(sender);
            // The receiver starts before the sender, so it is already on the group when the file
            // goes out.
            receiver.Start(group, port, Guid.NewGuid(), gid);
            sender.Start(group, port, Guid.NewGuid(), gid);

            // 300 * 1024 = 307200 bytes. The fixed seed 24 gives the same content on every run.
            byte[] content = new byte[300 * 1024];
            new Random(24).NextBytes(content);
            sender.SendFile(mid, gid, content);

            string hash;
            using (MD5 md5 = MD5.Create()) hash = BitConverter.ToString(md5.ComputeHash(content));
            // The expected value carries the message id as well as the hash, so both must match.
            Assert.Equal(mid + ":" + hash, receiver.Received(30000));
        }

        /// <summary>
        /// A peer asking for a file's information over a direct link (FTMsgHandler) gets the
        /// transfer information the object space gives for that group and content.
        /// </summary>
        [Fact]
        public void AskFileInfoRaisesTransferInfoRequired()
        {
            Guid cid = Guid.NewGuid(), gid = Guid.NewGuid(), pid = Guid.NewGuid();
            FTMsgHandler h = new FTMsgHandler(null);
            TransferInfo asked = null;
            h.TransferInfoRequired += (s, ti) => asked = ti;

            Com.EltaNex.Common.FileTransfer.Message.FileMessage fm = new Com.EltaNex.Common.FileTransfer.Message.FileMessage(cid, gid, 2, new byte[0]); // step AskFileInfo
            byte[] b = new byte[64];
            int n = fm.Encode(b, 0);
            // Encode writes a 4-byte length prefix first, and copying from offset 4 drops it.
            byte[] msg = new byte[n - 4]; // without the length prefix, as transports hand it on
            Array.Copy(b, 4, msg, 0, msg.Length);

            // True means the handler took the message as its own.
            Assert.True(h.TryHandle(new ConnectionContext(pid), new AMessageHeader(Guid.NewGuid(), pid, Guid.Empty, gid), msg));
            Assert.Equal(gid, asked.GroupId);
            Assert.Equal(cid, asked.ContentId);
            h.Dispose();
        }
    }
}
