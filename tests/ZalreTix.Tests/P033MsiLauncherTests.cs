using System;
using System.IO;
using Xunit;

namespace ZalreTix.Tests
{
    public class P033MsiLauncherTests
    {
        private static string NewDir()
        {
            // Each test gets its own folder with the launcher copy, so what the launcher finds
            // beside itself belongs to that test alone.
            string dir = Path.Combine(Path.GetTempPath(), "msil" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(ProgramRunner.OutDir, "MsiLauncher.exe"), Path.Combine(dir, "MsiLauncher.exe"));
            return dir;
        }

        // a host-program stand-in: a script that leaves its arguments behind
        private static void WriteScript(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // WaitForExit makes sure the script is executable before the launcher runs it.
            System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
        }

        [Fact]
        public void Setup_RunsSetupExeBesideItAndWaitsForIt()
        {
            string dir = NewDir();
            WriteScript(Path.Combine(dir, "Setup.exe"), "echo ran > \"$(dirname \"$0\")/setup.ran\"");
            var r = ProgramRunner.Run("MsiLauncher.exe", "SETUP", 60000, dir);
            Assert.True(File.Exists(Path.Combine(dir, "setup.ran")), r.Output);
        }

        [Fact]
        public void OtherArgument_RunsMsiexecOnThePackageBesideItAndWaitsForIt()
        {
            string dir = NewDir(), bin = Path.Combine(dir, "bin");
            Directory.CreateDirectory(bin);
            // The one-second sleep means the args file exists only if the launcher waited for
            // msiexec to exit.
            WriteScript(Path.Combine(bin, "msiexec"), "sleep 1; echo \"$@\" > \"$(dirname \"$0\")/msiexec.args\"");
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide, so it is put first here and restored in the finally.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                var r = ProgramRunner.Run("MsiLauncher.exe", "install", 60000, dir);
                Assert.Equal("/i " + Path.Combine(dir, "ZalreTixSetup.msi"), File.ReadAllText(Path.Combine(bin, "msiexec.args")).Trim());
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }
    }
}
