using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using Xunit;

namespace ZalreTix.Tests
{
    public class P042SyncGACTests
    {
        /// <summary>
        /// The GAC is the gac folder beside the directory that holds mscorlib, so the test checks
        /// the runtime it runs on.
        /// </summary>
        private static readonly string Gac = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "..", "gac");

        // an empty assembly signed with a fresh strong-name key, as the GAC requires
        private static string BuildSignedAssembly(string name)
        {
            // A new folder per call, so a file left by an earlier run never collides.
            string dir = Path.Combine(Path.GetTempPath(), "gac" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var asmName = new AssemblyName(name) { Version = new Version(1, 0, 0, 0),
                KeyPair = new StrongNameKeyPair(new RSACryptoServiceProvider(1024).ExportCspBlob(true)) };
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.Save, dir);
            // The module gets the file name Save writes, so the whole assembly is that one dll.
            builder.DefineDynamicModule(name + ".dll", name + ".dll");
            builder.Save(name + ".dll");
            return Path.Combine(dir, name + ".dll");
        }

        [Fact]
        public void InstallThenUninstall_PutsTheAssemblyIntoTheGacAndTakesItOut()
        {
            // A random suffix keeps the name from matching an assembly left in the GAC by an
            // earlier failed run.
            string name = "P042Gac" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string path = BuildSignedAssembly(name);

            var r = ProgramRunner.Run("SyncGAC.exe", "-I \"" + path + "\"");
            Assert.Contains("Assembly successfully installed", r.Output);
            Assert.True(Directory.Exists(Path.Combine(Gac, name)), r.Output);

            // Uninstall takes the simple name, not the path; "-u" here and "-U" below test both
            // cases of the switch.
            r = ProgramRunner.Run("SyncGAC.exe", "-u " + name);
            Assert.Contains("Assembly successfully uninstalled", r.Output);
            Assert.False(Directory.Exists(Path.Combine(Gac, name)), r.Output);
        }

        [Theory]
        [InlineData("-U P042NotInTheGac", "Assembly not found in the GAC: P042NotInTheGac")]
        [InlineData("-I /nonexistent/P042.dll", "Failure adding assembly /nonexistent/P042.dll")]
        public void Failure_PrintsTheErrorNotSuccess(string args, string printed)
        {
            var r = ProgramRunner.Run("SyncGAC.exe", args);
            Assert.Contains(printed, r.Output);
            // Neither success message may appear when the step fails.
            Assert.DoesNotContain("successfully", r.Output);
        }

        [Theory]
        [InlineData("")]
        [InlineData("-I")]
        [InlineData("-I a.dll b.dll")]
        [InlineData("-X a.dll")]
        public void WrongArguments_PrintUsage(string args)
        {
            // A missing, extra or unknown argument all print the usage text.
            Assert.StartsWith("MyGac DrareNor usages", ProgramRunner.Run("SyncGAC.exe", args).Output);
        }
    }
}
