using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZalreTix.Tests
{
    [Collection("Server program")]
    public class P015ServerHostTests
    {
        // Explorer lists what the server holds (017 as 021 starts it, behind its licence checks: ServerHost):
        // the group, its folder and documents with their columns; "check out" from a document's menu puts
        // the checked-out overlay on it; an empty name is refused
        [Fact]
        public void WithTheServer_ListsTheGroup_ChecksOutADocument_RefusesAnEmptyName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p015" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            var psi = new ProcessStartInfo("mono", "ServerHost.exe \"" + dir + "\" --wait 5 --item a.txt --verb FileCheckOut --rename \"\"")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.Combine(ProgramRunner.OutDir, "Server") };
            psi.EnvironmentVariables["HOME"] = dir; // the registry naming the profile's folder
            psi.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            string output;
            using (Process host = Process.Start(psi))
            {
                var read = host.StandardOutput.ReadToEndAsync();
                if (!host.WaitForExit(90000))
                    host.Kill();
                output = read.Result.Replace("\r", "");
            }
            Assert.Contains("\n  Team | Column.Name=Team | Column.Author=alice", output);
            Assert.Contains("\n    Plans | Name=Plans", output);
            Assert.Matches("\n      a.txt \\| Name=a.txt \\| Column.Version=1 \\| Column.Size=13 Size.Byte[^\n]*Guid=[-0-9a-f]+\n", output);
            Assert.Contains("\n      b.txt | Name=b.txt", output);
            Assert.Contains("Menu.ChkOut [FileCheckOut]", output);
            Assert.Matches("\nafter FileCheckOut: a.txt [^\n]*\\| overlay=pencil.ico\n", output);
            Assert.Contains("\nrename to '': refused", output);
        }
    }
}
