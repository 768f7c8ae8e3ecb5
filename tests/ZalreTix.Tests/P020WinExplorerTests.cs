using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using GalleNia.EZNamespaceExtensions;
using Com.EltaNex.Common.CalneDex.Remotable;
using Microsoft.Win32;
using SEInterfaces.Remotable;
using Xunit;
using ZalreTixWinExplorer;
using ZalreTixWinExplorer.Helper.Cache;
using ZalreTixWinExplorer.Helper.DragDrop;
using ZalreTixWinExplorer.Helper.Menu;

namespace ZalreTix.Tests
{
    public class P020WinExplorerTests
    {
        const string Clsid = "{5280EF75-6F75-431A-8FB5-CD1CF5BC46C2}";

        // 023 (or the installer) registers the DLL: the root's COM register function puts the root
        // folder under HKCR\CLSID and in the desktop's namespace; unregistering takes both away
        [Fact]
        public void RegisterFunction_PutsTheRootInTheShellNamespace()
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            string place = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\" + Clsid;
            typeof(SEBrowserRoot).GetMethod("Register", flags).Invoke(null, new object[] { typeof(SEBrowserRoot) });
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid))
            {
                Assert.Equal("ZalreTix", key.GetValue(""));
                Assert.EndsWith(Path.Combine("Helper", "Icon", "image.LogoSE.ico") + ",0", (string)key.OpenSubKey("DefaultIcon").GetValue(""));
            }
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(place));

            typeof(SEBrowserRoot).GetMethod("Unregister", flags).Invoke(null, new object[] { typeof(SEBrowserRoot) });
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid));
            Assert.Null(Registry.LocalMachine.OpenSubKey(place));
        }

        // the tree is for the Professional, Beta and Private editions of ZalreTix.exe beside the DLL:
        // another edition (here a Debug build) gets the notice and no groups
        [Fact]
        public void OtherEdition_ShowsTheNoticeAndNoGroups()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p020" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "Explorer.exe", "ZalreTixWinExplorer.dll", "ZalreTix.Common.dll", "GalleNia.EZNamespaceExtensions.dll",
                "GalleNia.EZShellExtensions20.dll", "GalleNia.EZShellExtensions.dll" })
                File.Copy(Path.Combine(ProgramRunner.OutDir, file), Path.Combine(dir, file));
            File.Copy(typeof(P020WinExplorerTests).Assembly.Location, Path.Combine(dir, "ZalreTix.exe"));

            var r = ProgramRunner.Run("Explorer.exe", "ZalreTixWinExplorer.dll --wait 1", 60000, dir);
            Assert.Contains("root: ZalreTix", r.Output);
            Assert.Contains("view: MessageView Message.ProVersionOnlyW", r.Output);
            Assert.DoesNotContain("\n  ", r.Output); // no child listed
        }

        // Explorer lists what the desktop program holds (its remote factory, here on a new profile behind
        // the program's licence checks: WinExplorerHost): the group, its folder and documents with their
        // columns; "check out" from a document's menu marks it checked out; an empty name is refused
        [Fact]
        public void WithTheDesktop_ListsTheGroup_ChecksOutADocument_RefusesAnEmptyName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p020" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            var psi = new ProcessStartInfo("mono", "WinExplorerHost.exe \"" + dir + "\" --item a.txt --verb openForModification --rename \"\"")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = ProgramRunner.OutDir };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp"); // the IPC port SEIPCChannel is the run's own
            string output;
            using (Process host = Process.Start(psi))
            {
                var read = host.StandardOutput.ReadToEndAsync();
                if (!host.WaitForExit(120000))
                    host.Kill();
                output = read.Result.Replace("\r", "");
            }
            Assert.Contains("\n  Team | Column.Name=Team | Column.Author=alice", output);
            Assert.Contains("\n    Plans | Name=Plans", output);
            Assert.Contains("\n      a.txt | Name=a.txt | Column.Version=0 | Column.Size=13 Size.Byte", output);
            Assert.Contains("\n      b.txt | Name=b.txt", output);
            Assert.Contains("Menu.ForceChkOut [openForModification]", output);
            Assert.Contains("\nafter openForModification: *a.txt | Name=(*)a.txt", output);
            Assert.Contains("\nrename to '': refused", output);
        }

        // the cache of the objects the extension fetched lets an entry go once its lease has run out
        [Fact]
        public void ObjectCache_AnUnusedEntryExpires()
        {
            using (var cache = new ObjectCache<string, object>(2, TimeSpan.FromMilliseconds(100)))
            {
                cache.Add("Folder_1", new object());
                System.Threading.Thread.Sleep(1000);
                Assert.False(cache.ContainsKey("Folder_1"));
            }
        }

        // a release of a listed history whose own remote object has left the cache (its lease ran out)
        // gets no release menu, and building the menu does not fail
        [Fact]
        public void ReleaseMenu_WithoutItsRemoteRelease_AddsNothing()
        {
            var history = new SEHistory(Guid.NewGuid());
            var document = (IRemoteDocument)FormatterServices.GetUninitializedObject(typeof(RemoteDocument));
            ObjectCacheManager.Get().SaveRemoteFSObject(history.Id, ItemType.Document, document);
            var menu = new ShellMenu();
            MenuBuilder.Get().AddMenu(new GetMenuitemsEventArgs(menu, new NSEItem[] { new SERelease(Guid.NewGuid()) }), history);
            Assert.Empty(menu.Items);
        }

        // dragging onto a folder: Ctrl+Alt links, Alt moves, anything else copies
        [Theory]
        [InlineData(0x8 | 0x20, DragDropEffects.Link)]
        [InlineData(0x20, DragDropEffects.Move)]
        [InlineData(0x8, DragDropEffects.Copy)]
        public void DragOver_TheKeysChooseTheEffect(int keyState, DragDropEffects effect)
        {
            DragDropHelper helper = DragDropHelper.CreateDragDropHelper(new SEBrowserRoot());
            var e = new NSEDragEventArgs(new NSEDataObject(new NSEItem[0]), keyState, DragDropEffects.None, IntPtr.Zero);
            helper.DragOver(e);
            Assert.Equal(effect, e.Effect);
        }
    }
}
