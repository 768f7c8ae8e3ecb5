using System;
using System.IO;
using Xunit;

namespace ZalreTix.Tests
{
    public class P023RegisterExtensionTests
    {
        // an assembly to register: this test assembly, copied to <dir>/<sub>/P023Ext.dll
        private static string CopyAssembly(string sub)
        {
            // A fresh GUID-named directory per call keeps parallel tests apart and keeps File.Copy
            // from failing on a file that already exists.
            string dir = Path.Combine(Path.GetTempPath(), "regext" + Guid.NewGuid().ToString("N"), sub);
            Directory.CreateDirectory(dir);
            File.Copy(typeof(P023RegisterExtensionTests).Assembly.Location, Path.Combine(dir, "P023Ext.dll"));
            return Path.Combine(dir, "P023Ext.dll");
        }

        // Mono has no RegistrationServices: the tool reports the failure and goes on
        [Theory]
        [InlineData("-i", "COM Interop registeration of assembly failed!System.NotImplementedException", "RegisterAssembly")]
        [InlineData("-u", "COM Interop unregisteration of assembly failed!System.NotImplementedException", "UnregisterAssembly")]
        public void RegisterOrUnregister_LoadsTheAssemblyAndCallsRegistrationServices(string option, string printed, string call)
        {
            string path = CopyAssembly("lib");
            var r = ProgramRunner.Run("RegisterExtension.exe", option + " \"" + path + "\"");
            Assert.Contains("Processing file : " + path, r.Output);
            Assert.Contains(printed, r.Output);
            Assert.Contains("RegistrationServices." + call, r.Output);
        }

        [Fact]
        public void ObjPath_IsFixedUpToBinUnlessNoFixup()
        {
            string path = CopyAssembly(Path.Combine("proj", "obj", "Release"));
            // The copy sits at <tmp>/regextN/proj/obj/Release/P023Ext.dll. Three GetDirectoryName
            // steps give <tmp>/regextN/proj, so the expected path is
            // <tmp>/regextN/proj/bin/P023Ext.dll.
            string bin = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(path))), "bin", "P023Ext.dll");
            var r = ProgramRunner.Run("RegisterExtension.exe", "\"" + path + "\"");
            // Nothing is copied to bin, so loading the fixed-up path fails and names that bin
            // path.
            Assert.Contains("System.IO.FileNotFoundException", r.Output);
            Assert.Contains(bin, r.Output);
            r = ProgramRunner.Run("RegisterExtension.exe", "-nofixup \"" + path + "\"");
            // With -nofixup the obj copy itself loads and gets as far as registration.
            Assert.Contains("System.NotImplementedException", r.Output);
        }

        [Fact]
        public void MissingAndVendorFiles_AreNotRegistered()
        {
            var r = ProgramRunner.Run("RegisterExtension.exe", "/nonexistent/P023.dll GalleNia.EZShellExtensions.dll");
            // A missing file is reported, and the tool carries on with the next argument.
            Assert.Contains("Processing file : /nonexistent/P023.dll\nFile not found", r.Output);
            // Nothing is printed after the vendor file's name, so no registration result is
            // written for it.
            Assert.EndsWith("GalleNia.EZShellExtensions.dll", r.Output.Trim());
        }
    }
}
