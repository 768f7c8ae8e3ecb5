using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ZalreTix.Tests
{
    public class P046WaitForTests
    {
        // WaitFor.exe and what it loads, copied to a fresh folder with a ZalreTix.exe stand-in
        // (a script that leaves its mark) beside it
        private static string NewInstallDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "waitfor" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in new[] { "WaitFor.exe", "WaitFor.exe.config", "NetFwTypeLib.dll", "libwin32stub.so" })
                File.Copy(Path.Combine(ProgramRunner.OutDir, f), Path.Combine(dir, f));
            // exec: the orphan it leaves is not named ZalreTix.exe (the Admin tests look for that name)
            File.WriteAllText(Path.Combine(dir, "ZalreTix.exe"), "#!/bin/sh\nexec /bin/echo started > \"$(dirname \"$0\")/zalretix.ran\"\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "ZalreTix.exe")).WaitForExit();
            return dir;
        }

        private static bool Started(string dir, int tries = 50)
        {
            for (int i = 0; i < tries && !File.Exists(Path.Combine(dir, "zalretix.ran")); i++) Thread.Sleep(100);
            return File.Exists(Path.Combine(dir, "zalretix.ran"));
        }

        [Fact]
        public void Pid_WaitsForTheProcessThenStartsZalreTix()
        {
            string dir = NewInstallDir();
            // Mono 6.8 cannot wait for a process that is not its child: WaitForExit returns at once
            using (Process sleep = Process.Start("sleep", "30"))
            {
                try
                {
                    var r = ProgramRunner.Run("WaitFor.exe", sleep.Id.ToString(), 60000, dir);
                    Assert.Contains("Wait for " + sleep.Id + " ... ", r.Output);
                    Assert.True(Started(dir), r.Output);
                }
                finally { sleep.Kill(); }
            }
        }

        [Theory]
        [InlineData("2147483647", "Start Application", true)]   // no such process: nothing to wait for
        [InlineData("0", "Pid too small: 0", true)]
        [InlineData("abc", "Invalid Pid - abc", false)]
        [InlineData("", "No Pid ... Exit", false)]
        public void Pid_OtherValues(string arg, string printed, bool starts)
        {
            string dir = NewInstallDir();
            var r = ProgramRunner.Run("WaitFor.exe", arg, 60000, dir);
            Assert.Contains(printed, r.Output);
            Assert.DoesNotContain("Wait for", r.Output);
            Assert.Equal(starts, Started(dir, starts ? 50 : 3));
        }

        [Fact]
        public void OpenFw_ChecksTheExecutableThenAsksTheFirewall()
        {
            string dir = NewInstallDir();
            Assert.Contains("Invalid argument for --openFw", ProgramRunner.Run("WaitFor.exe", "--openFw ZalreTix missing.exe", 60000, dir).Output);
            // Mono cannot activate the firewall COM class by ProgID: Main reports the error
            var r = ProgramRunner.Run("WaitFor.exe", "--openFw ZalreTix \"" + Path.Combine(dir, "ZalreTix.exe") + "\"", 60000, dir);
            Assert.Contains("Error: System.NotImplementedException", r.Output);
            Assert.Contains("FirewallManager.AuthorizeApplication", r.Output);
        }

        [Fact]
        public void FindPID_NoInstallerWindowGivesZero()
        {
            var r = ProgramRunner.Run("WaitFor.exe", "--findPID", 60000, NewInstallDir());
            Assert.Contains("> Handle = 0", r.Output);
            Assert.Contains("PID= 0", r.Output);
        }
    }
}
