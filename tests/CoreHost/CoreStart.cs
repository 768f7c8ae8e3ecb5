using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using CeLib;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.DocumentService;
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
    /// The core's start as the programs make it on a new data folder: the database, the object space,
    /// the local peer ("alice" unless named), the group, folder and document services. Shared by the test
    /// hosts; peerMade runs once the local peer is set (P2PHost starts the peer monitor there).
    /// </summary>
    static class CoreStart
    {
        public static IPeer Start(string dir, string name = "alice", string description = "peer A", System.Action peerMade = null)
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
            IPeer me = ps.CreatePeer(name, description, new RSACryptoServiceProvider(1024));
            me.CommitLocally();
            ps.Local = me;
            if (peerMade != null)
                peerMade();

            GroupServiceSingleton.Get();
            IFolderService fs = FolderServiceSingleton.Get();
            fs.RootPath = Directory.CreateDirectory(Path.Combine(dir, "SE")).FullName;
            Data.SEPath = fs.RootPath;
            DocumentServiceSingleton.Get();
            return me;
        }

        /// <summary>
        /// Beside this peer, its networking started, the peer "b" started in P2PHost's "conference" scenario (p2pHost,
        /// its exe) in the folder: each writes "id port" and its public key there (as P2PHost's peers do), each takes
        /// the other as an accepted peer seen on 127.0.0.1. Returns b's id once linked (ServerHost and DesktopHost).
        /// </summary>
        public static Guid SecondPeer(string root, string p2pHost)
        {
            File.WriteAllText(Path.Combine(root, "a.pk"), PeerServiceSingleton.Get().Local.PublicKey);
            File.WriteAllText(Path.Combine(root, "a.id"), Data.PeerId + " " + BTServiceSingleton.Init(null).Settings.ListenPort);
            Process.Start(new ProcessStartInfo("mono", "\"" + p2pHost + "\" \"" + root + "\" conference b") { UseShellExecute = false });
            string bid = Path.Combine(root, "b.id");
            for (int i = 0; i < 600 && !File.Exists(bid); i++)
                Thread.Sleep(100);
            string[] o = File.ReadAllText(bid).Split(' ');
            IPeer b = PeerServiceSingleton.Get().CreatePeer(new Guid(o[0]), "b", "", "peer", File.ReadAllText(Path.Combine(root, "b.pk")));
            b.Characteristics |= PeerCharacteristic.INSTALLED | PeerCharacteristic.Accepted;
            b.CommitLocally();
            PeerMonitor.PeerWasSeen(b.Id, new byte[] { 127, 0, 0, 1 }, int.Parse(o[1]), NetworkType.LAN);
            PeerMonitor.MonitorPeer(b.Id);
            for (int i = 0; i < 100 && SEP2PConnectionManager.Instance.SynchroConnectionCount == 0; i++)
                Thread.Sleep(100);
            return b.Id;
        }
    }
}
