using System;
using System.IO;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.TimeService;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>
    /// The core (object space, mapping.dll, peer/group/folder/document services) started in its own
    /// process by out/CoreHost.exe on a new data folder, one scenario a run.
    /// </summary>
    public class P036CoreTests
    {
        static string Run(string scenario)
        {
            string dir = Path.Combine(Path.GetTempPath(), "core" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var r = ProgramRunner.Run("CoreHost.exe", "\"" + dir + "\" " + scenario);
            foreach (string line in r.Output.Split('\n'))
                if (line.StartsWith("RESULT "))
                    return line.Substring(7).Trim();
            return r.Output;
        }

        [Fact]
        public void SinglePeer_GroupFolderDocument_CheckOutIn_TheReferenceIsKeptAndTheFirstReleaseRead_RecycleBin()
        {
            Assert.Equal("True|Specs|1|hello|True|1|False|2|True|hello|True|True|False|0", Run("documents"));
        }

        [Fact]
        public void GroupWithPassword_IsCreatedAndJoined_ItsRealKeyAndIVAreTheClearOnes()
        {
            Assert.Equal("True,True,True|key|iv", Run("password"));
        }

        [Fact]
        public void GroupWithSecondMember_FolderAndDocumentChangesAreLoggedForIt()
        {
            // folder created (F1), document created (D2), its content (D10), checked out (D4, dropped by the
            // check-in), checked in (D8), deleted (D5); a second document created and checked out
            Assert.Equal("True|F1,D2,D10,D8,D5,D2,D10,D4", Run("invite"));
        }

        [Fact]
        public void TwoPeers_BJoinsLate_GetsTheEarlierFolder_SeesFolderAndDocument_ChecksOut_SeesTheDeletion()
        {
            // out/P2PHost.exe (002's two-peer helper): A and B in two processes, linked on 127.0.0.1;
            // B joins after A added a first folder: it comes from A's redo log (a late joiner gets the changes).
            // A: B's check-out seen, its own second check-out forced, the deleted document in its recycle bin,
            // told of B's acknowledgements of its changes (each logged for B);
            // B: access, the folder with one document, its name, its content checked out, the document deleted
            // and in B's recycle bin
            string dir = Path.Combine(Path.GetTempPath(), "team" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var r = ProgramRunner.Run("P2PHost.exe", "\"" + dir + "\" team");
            Assert.Contains("RESULT a linked|True|True|True|acked True", r.Output);
            Assert.Contains("RESULT b linked|True|Early:0,Specs:1|spec.txt|shared|True,True", r.Output);
        }

        [Fact]
        public void TwoPeers_MessageToAContact_ToAGroup_AndAConferenceLine_ReachTheOtherOnce()
        {
            // out/P2PHost.exe "message": A sends B a message, then one to their group, then says a line in a
            // conference with B (the desktop's conference manager on both). B: both messages stored as from
            // A, told of each message once, the line once in its conference window; A: told of nothing,
            // its own line once in its window
            string dir = Path.Combine(Path.GetTempPath(), "im" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var r = ProgramRunner.Run("P2PHost.exe", "\"" + dir + "\" message");
            Assert.Contains("RESULT b linked|hello b<True,hello team<True|conf:hello conf,group:hello team,peer:hello b|shown 1", r.Output);
            Assert.Contains("RESULT a linked||shown 1", r.Output);
        }

        [Fact]
        public void Permissions_FolderRightHoldsForItsDocuments_DocumentRightWins()
        {
            Assert.Equal("True,False,False|default|True", Run("permissions"));
        }

        [Fact]
        public void RecycleBin_IsEmptyForAGroupWhoseDocumentsAreNotDeleted()
        {
            Assert.Equal("False,True", Run("recyclebin"));
        }

        [Fact]
        public void RemoteGroupService_KnownGroupsOfAType_AreThoseOfThatType()
        {
            Assert.Equal("Open|Board|Board,Open", Run("remote"));
        }

        [Fact]
        public void WrongOperations_AreRefused()
        {
            Assert.Equal("NotCheckedOutException|1|NotUniqueException|NotUniqueException|DuplicateNameException", Run("refusals"));
        }

        [Fact]
        public void FolderSize_PastTwoGigabytes_IsTheTotalOfItsDocumentsAndSubfolders()
        {
            // the sizes are stored values; GetFolderSize reads only the database, so the manager is not started
            string dir = P007DBProtectionTests.CreateDatabase("pw");
            DbManager.ChangeDBLayer("SQLServerCe", 5, string.Format("Data Source = \"{0}\"; password=\"pw\"", Path.Combine(dir, "SEDB.sdf")));
            Guid r = Guid.NewGuid(), c = Guid.NewGuid(), d = Guid.NewGuid();
            foreach (Guid[] f in new[] { new[] { r, Guid.Empty }, new[] { c, r }, new[] { d, Guid.Empty } })
                DbManager.ExecuteNonQuerySimple(null, "INSERT INTO t_folder (pk_folder_id, fk_parent_id, date_delete) VALUES (@id, @p, @date)",
                    DbManager.GetDbParameter("@id", f[0]), DbManager.GetDbParameter("@p", f[1]), DbManager.GetDbParameter("@date", TimeManager.MinInvalid));
            foreach (Guid f in new[] { r, c, d, d })
                DbManager.ExecuteNonQuerySimple(null, "INSERT INTO t_document (pk_document_id, fk_folder_id, doc_size, date_delete) VALUES (@id, @f, @s, @date)",
                    DbManager.GetDbParameter("@id", Guid.NewGuid()), DbManager.GetDbParameter("@f", f),
                    DbManager.GetDbParameter("@s", 1610612736L), DbManager.GetDbParameter("@date", TimeManager.MinInvalid));
            FolderManager fm = (FolderManager)FormatterServices.GetUninitializedObject(typeof(FolderManager));

            // 1.5 GB in r and 1.5 GB in its subfolder c; two documents of 1.5 GB in d
            Assert.Equal(3221225472L, fm.GetFolderSize(r));
            Assert.Equal(3221225472L, fm.GetFolderSize(d));
        }
    }
}
