using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZalreTix.Tests
{
    public class P018InstallerTests
    {
        /// <summary>
        /// Mono's InstallUtil runs the custom actions as Windows Installer would, for a new user:
        /// own home (desktop, user registry with Windows' Run key) and machine registry.
        /// </summary>
        [Fact]
        public void InstallUtil_InstallThenCommit_MakesShortcutAndAutostart_StartsWaitFor()
        {
            string root = Path.Combine(Path.GetTempPath(), "p018-" + Path.GetRandomFileName());
            string app = Path.Combine(root, "app"), home = Path.Combine(root, "home"), machine = Path.Combine(root, "machine");
            string run = Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(run);
            Directory.CreateDirectory(Path.Combine(home, "Desktop"));
            Directory.CreateDirectory(Path.Combine(home, ".local/share"));
            foreach (string pattern in new[] { "*.dll", "*.config", "*.so" })
                foreach (string file in Directory.GetFiles(ProgramRunner.OutDir, pattern))
                    File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            // WaitFor.exe stand-in: notes the process id it is asked to wait for
            string waitFor = Path.Combine(app, "WaitFor.exe");
            File.WriteAllText(waitFor, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/waitfor.txt\"\n");
            Process.Start("chmod", "+x " + waitFor).WaitForExit();

            var psi = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe ZalreTixInstaller.dll")
            { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = app };
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = machine;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Contains("OnCommitted", output);
            }

            // unsigned build: the install date's key can't be derived, so no date is written
            Assert.Empty(Directory.Exists(Path.Combine(machine, "LocalMachine"))
                ? Directory.GetFiles(Path.Combine(machine, "LocalMachine"), "values.xml", SearchOption.AllDirectories) : new string[0]);
            Assert.Contains("TargetPath=" + Path.Combine(app, "ZalreTix.exe"), File.ReadAllText(Path.Combine(home, "Desktop/ZalreTix.lnk")));
            Assert.Contains(Path.Combine(app, "ZalreTix.exe") + "&quot; --minimized", File.ReadAllText(Path.Combine(run, "values.xml")));
            // no installer window here: WaitFor waits for process 0
            Assert.Equal("0", File.ReadAllText(Path.Combine(app, "waitfor.txt")).Trim());
            Directory.Delete(root, true);
        }
    }
}
