using System.IO;
using Xunit;

namespace ZalreTix.Tests
{
    public class P033MsiLauncherTests
    {
        [Fact]
        public void Setup_RunsSetupExeBesideItAndWaitsForIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "msil" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(ProgramRunner.OutDir, "MsiLauncher.exe"), Path.Combine(dir, "MsiLauncher.exe"));
            // Setup.exe stand-in: a script that leaves a mark behind
            File.WriteAllText(Path.Combine(dir, "Setup.exe"), "#!/bin/sh\necho ran > \"$(dirname \"$0\")/setup.ran\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "Setup.exe")).WaitForExit();
            var r = ProgramRunner.Run("MsiLauncher.exe", "SETUP", 60000, dir);
            Assert.True(File.Exists(Path.Combine(dir, "setup.ran")), r.Output);
        }
    }
}
