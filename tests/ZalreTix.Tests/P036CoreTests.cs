using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using CeLib;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>
    /// The core's start as the desktop's SESrv does it (InitPrimaryLayer, InitVss, InitSEComponents):
    /// a new database, the mapping from mapping.dll, the object space, the core services with a new
    /// local peer. The services are process-wide singletons: one start for the class.
    /// </summary>
    public class P036CoreStart
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "core" + Guid.NewGuid().ToString("N"));
        public readonly IPeerService Peers;
        public readonly IGroupService Groups;
        public readonly IFolderService Folders;
        public readonly IDocumentService Documents;
        public readonly IPeer Me;

        public P036CoreStart()
        {
            Directory.CreateDirectory(Dir);
            string sdf = Path.Combine(Dir, "SEDB.sdf");
            CeHelper.InstallCeDatabase(sdf, Path.Combine(ProgramRunner.OutDir, "install.sql"), false, 256, 256);
            DbManager.ChangeDBLayer("SqlServerCe", 5, string.Format("Data Source = \"{0}\"", sdf));
            DbManager.CheckAndUpdate();
            DbManager.ContentSavePath = Directory.CreateDirectory(Path.Combine(Dir, "contents")).FullName;

            ObjectServiceSingleton.Init(Assembly.Load("mapping"));
            IVirtualSpaceService vss = VirtualSpaceServiceSingleton.Get();
            vss.InitService();
            AConfigStorage.Init(new string[] { "DB" });
            Initializer.Init(AConfigStorage.Get());
            Data.IncomingDirectoryPath = Directory.CreateDirectory(Path.Combine(Dir, "incoming")).FullName;
            Initializer.LoadState(vss as IInitializable);
            vss.Init(Data.IncomingDirectoryPath);

            Peers = PeerServiceSingleton.Get();
            Peers.Init();
            Me = Peers.CreatePeer("alice", "peer A", new RSACryptoServiceProvider(1024));
            Me.CommitLocally();
            Peers.Local = Me;

            Groups = GroupServiceSingleton.Get();
            Folders = FolderServiceSingleton.Get();
            Folders.RootPath = Directory.CreateDirectory(Path.Combine(Dir, "SE")).FullName;
            Data.SEPath = Folders.RootPath;
            Documents = DocumentServiceSingleton.Get();
        }

        public IGroup NewGroup(string name)
        {
            return Groups.CreateGroup(name, "", GroupType.NORMAL, new List<IPeer> { Me }, null, "", false);
        }

        public IDocument NewDocument(IFolder f, string name, string text)
        {
            string file = Path.Combine(Dir, name);
            File.WriteAllText(file, text);
            return f.AddDocument(file, "", null);
        }
    }

    public class P036CoreTests : IClassFixture<P036CoreStart>
    {
        readonly P036CoreStart core;

        public P036CoreTests(P036CoreStart core)
        {
            this.core = core;
        }

        [Fact]
        public void SinglePeer_GroupFolderDocument_CheckOutIn_RecycleBin()
        {
            IGroup g = core.NewGroup("Team");
            Assert.True(g.AccessGranted);
            IFolder specs = g.RootFolder.AddFolder("Specs", "", null);
            IDocument d = core.NewDocument(specs, "a.txt", "hello");

            // the same objects come back from the database through the mapping
            Assert.Equal("Specs", core.Folders.LoadFolderById(specs.Id).Name);
            Assert.Single(specs.Documents);

            using (var c = new MemoryStream())
            {
                d.CheckOut(c, null, "editing");
                Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(c.ToArray()));
            }
            Assert.True(d.IsCheckOutByPeer(core.Me.Id));
            IRelease v1 = d.CheckIn(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("hello v1")), "v1");
            Assert.Equal(1, v1.Sequence);
            Assert.False(d.IsCheckedOut);
            Assert.Equal(2, core.Documents.LoadDocumentById(d.Id).ReleaseHistory.Count);

            d.Delete();
            Assert.True(d.IsDeleted);
            Assert.Contains(g.DeletedObject, o => o.Id == d.Id);
            d.Undelete();
            Assert.False(d.IsDeleted);
            Assert.Empty(g.DeletedObject);
        }

        [Fact]
        public void CheckInWithoutCheckOut_IsRefused()
        {
            IGroup g = core.NewGroup("Refused");
            IDocument d = core.NewDocument(g.RootFolder, "b.txt", "b");

            Assert.Throws<NotCheckedOutException>(() => d.CheckIn(new MemoryStream(new byte[] { 1 }), "no"));
            Assert.Single(d.ReleaseHistory);
        }

        [Fact]
        public void SameNames_AreRefused()
        {
            IGroup g = core.NewGroup("Names");
            g.RootFolder.AddFolder("Docs", "", null);
            core.NewDocument(g.RootFolder, "c.txt", "c");

            Assert.Throws<NotUniqueException>(() => g.RootFolder.AddFolder("Docs", "", null));
            Assert.Throws<NotUniqueException>(() => core.NewDocument(g.RootFolder, "c.txt", "again"));
            Assert.ThrowsAny<Exception>(() => core.NewGroup("Names"));
        }
    }
}
