using System;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

namespace ZalreTix.Tests
{
    public class P010AdminTests
    {
        // ZalreTix.Admin.exe copied to a folder of its own, a ZalreTix.exe stand-in (a script that
        // counts its starts) beside it; the command classes run in this process from there
        private static readonly string Dir = InstallDir();

        private static string InstallDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "admin" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in new[] { "ZalreTix.Admin.exe", "ZalreTix.Admin.exe.config", "libwin32stub.so" })
                File.Copy(Path.Combine(ProgramRunner.OutDir, f), Path.Combine(dir, f));
            // exec: the started process leaves the name ZalreTix at once (Mono names an ended process not yet
            // reaped by its file name, which the commands' "already running" checks would then see)
            File.WriteAllText(Path.Combine(dir, "ZalreTix.exe"), "#!/bin/sh\nexec /bin/sh -c 'echo started >> \"$1\"' sh \"$(dirname \"$0\")/zalretix.ran\"\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "ZalreTix.exe")).WaitForExit();
            return dir;
        }

        // how many times ZalreTix.exe started
        private static int Starts(int expected)
        {
            string mark = Path.Combine(Dir, "zalretix.ran");
            for (int i = 0; i < 50 && (!File.Exists(mark) || File.ReadAllLines(mark).Length < expected); i++) Thread.Sleep(100);
            int n = File.Exists(mark) ? File.ReadAllLines(mark).Length : 0;
            File.Delete(mark);
            return n;
        }

        private static void Execute(string command, TextWriter output, params string[] args)
        {
            Assembly admin = Assembly.LoadFrom(Path.Combine(Dir, "ZalreTix.Admin.exe"));
            object cmd = Activator.CreateInstance(admin.GetType("ZalreTix.Admin." + command), true);
            TextWriter console = Console.Out;
            Console.SetOut(output ?? TextWriter.Null);
            try { cmd.GetType().GetMethod("Execute").Invoke(cmd, new object[] { args }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            finally { Console.SetOut(console); }
        }

        // Main as the user starts it, with the data folder named in a registry of its own (Mono
        // keeps the emulated registry under $HOME)
        private static ProgramRunner.Result RunMain(string args, string dataFolder)
        {
            string home = Path.Combine(Path.GetTempPath(), "adminhome" + Guid.NewGuid().ToString("N"));
            string key = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "drarenor");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"DATA\" type=\"string\">"
                + System.Security.SecurityElement.Escape(dataFolder) + "</value></values>");
            string oldHome = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", home);
            try { return ProgramRunner.Run("ZalreTix.Admin.exe", args); }
            finally { Environment.SetEnvironmentVariable("HOME", oldHome); }
        }

        [Fact]
        public void NoArguments_ChecksTheDatabaseOfTheDataFolderThenPrintsUsage()
        {
            string data = Path.Combine(Path.GetTempPath(), "admindata" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            using (var engine = new SqlCeEngine("Data Source = \"" + Path.Combine(data, "SEDB.sdf") + "\""))
                engine.CreateDatabase();
            var r = RunMain("", data);
            Assert.DoesNotContain("Error", r.Output);
            Assert.Contains("ZalreTix.Admin.exe <options>", r.Output);
            Assert.Equal(0, r.ExitCode);
        }

        [Fact]
        public void NoArguments_DataFolderWithoutDatabase_PrintsTheErrorNotUsage()
        {
            string data = Path.Combine(Path.GetTempPath(), "admindata" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            var r = RunMain("", data);
            Assert.Contains("Error: System.Data.SqlServerCe.SqlCeException", r.Output);
            Assert.DoesNotContain("Usage", r.Output);
            Assert.Equal(0, r.ExitCode);
        }

        [Fact]
        public void WaitForNotANumber_PrintsTheErrorBranch()
        {
            var r = ProgramRunner.Run("ZalreTix.Admin.exe", "--waitFor abc");
            Assert.Contains("Error: System.ArgumentException", r.Output);
            Assert.DoesNotContain("Start Server", r.Output);
        }

        // Mono names a running process by its executable (mono-sgen, dash), never ZalreTix: the
        // commands' "already running" checks do not see the ZalreTix.exe they started

        [Fact]
        public void WaitFor_WaitsForTheProcessThenStartsServerAndUI()
        {
            // the process waited for is a child of this one: Mono 6.8 waits only for its children
            using (Process sleep = Process.Start("sleep", "1"))
            {
                var output = new StringWriter();
                Execute("Commands.WaitForCmd", output, sleep.Id.ToString());
                Assert.True(sleep.HasExited);
                Assert.Contains("Wait for " + sleep.Id + " ... ", output.ToString());
                Assert.Contains("Start Server+Application", output.ToString());
                Assert.Equal(2, Starts(2));
            }
        }

        [Fact]
        public void Server_StartLaunchesZalreTixBesideTheTool_StopFindsNoServerRunning()
        {
            Execute("Commands.ZalreTixCmds", null, "StartServer");
            Assert.Equal(1, Starts(1));
            var e = Assert.Throws<InvalidOperationException>(() => Execute("Commands.ZalreTixCmds", null, "StopServer"));
            Assert.Equal("Server is not running", e.Message);
        }

        [Fact]
        public void OpenFirewall_ChecksTheExecutableThenAsksTheFirewall()
        {
            Assert.Throws<ArgumentException>(() => Execute("Commands.OpenFirewallCmd", null, "ZalreTix", Path.Combine(Dir, "missing.exe")));
            // Mono cannot activate the firewall COM class by ProgID
            var e = Assert.Throws<NotImplementedException>(() => Execute("Commands.OpenFirewallCmd", null, "ZalreTix", Path.Combine(Dir, "ZalreTix.exe")));
            Assert.Contains("FirewallManager.AuthorizeApplication", e.StackTrace);
        }

        [Fact]
        public void FindPID_NoInstallerWindowGivesZero()
        {
            Assembly admin = Assembly.LoadFrom(Path.Combine(Dir, "ZalreTix.Admin.exe"));
            MethodInfo find = admin.GetType("ZalreTix.Admin.Utils.Windows").GetMethod("GetMainInstallerPID", BindingFlags.Static | BindingFlags.NonPublic);
            TextWriter console = Console.Out;
            Console.SetOut(TextWriter.Null);
            try { Assert.Equal(0, find.Invoke(null, null)); }
            finally { Console.SetOut(console); }
        }
    }
}
