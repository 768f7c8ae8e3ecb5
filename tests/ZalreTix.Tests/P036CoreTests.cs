using System;
using System.IO;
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
        public void SinglePeer_GroupFolderDocument_CheckOutIn_RecycleBin()
        {
            Assert.Equal("True|Specs|1|hello|True|1|False|2|True|True|False|0", Run("documents"));
        }

        [Fact]
        public void GroupWithSecondMember_IsCreated()
        {
            Assert.Equal("True", Run("invite"));
        }

        [Fact]
        public void Permissions_FolderRightHoldsForItsDocuments_DocumentRightWins()
        {
            Assert.Equal("True,False,False|default|True", Run("permissions"));
        }

        [Fact]
        public void WrongOperations_AreRefused()
        {
            Assert.Equal("NotCheckedOutException|1|NotUniqueException|NotUniqueException|DuplicateNameException", Run("refusals"));
        }
    }
}
