using System;
using System.IO;
using System.Reflection;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Tools;
using MergerInterface;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.util;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>
    /// 029, 030, 035 on the Word and Writer stand-ins. Each test "installs" the programs it needs
    /// into the registry as their installers do, and removes them again.
    /// </summary>
    public class P030OfficeTests : IDisposable
    {
        /// <summary>
        /// A 64-bit process puts the OpenOffice keys under Wow6432Node, for example
        /// SOFTWARE\Wow6432Node\OpenOffice.org\... A 32-bit process uses no prefix.
        /// </summary>
        static readonly string Wow = IntPtr.Size == 8 ? @"Wow6432Node\" : "";
        readonly string dir = Path.Combine(Path.GetTempPath(), "p030-" + Guid.NewGuid().ToString("N"));
        readonly MergeConfigManager mcm;

        public P030OfficeTests()
        {
            // Clearing first removes keys left by a run that stopped before Dispose, so each test
            // starts with nothing installed.
            Uninstall();
            Directory.CreateDirectory(dir);
            Initializer.Init(new XMLConfigStorage(Path.Combine(dir, "settings.xml")));
            mcm = MergeConfigManager.Instance;
            // Cleared so each test starts from the default text extensions.
            mcm.SetValue(MergeConfigManager.KEY_TEXT_EXT, null);
        }

        public void Dispose()
        {
            Uninstall();
            Directory.Delete(dir, true);
        }

        static void InstallWord()
        {
            Registry.ClassesRoot.CreateSubKey(@"Word.Application\CLSID").SetValue("", "{000209FF-0000-0000-C000-000000000046}");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Word.Application\CurVer").SetValue("", "Word.Application.12");
            Registry.ClassesRoot.CreateSubKey(".doc").SetValue("", "Word.Document.8");
            // The open command quotes the executable and adds arguments. FindExecutable is
            // expected to return only the bare path.
            Registry.ClassesRoot.CreateSubKey(@"Word.Document.8\shell\open\command")
                .SetValue("", "\"C:\\Program Files\\Microsoft Office\\OFFICE12\\WINWORD.EXE\" /n \"%1\"");
        }

        void InstallWriter()
        {
            Registry.ClassesRoot.CreateSubKey(@"com.sun.star.ServiceManager\CLSID").SetValue("", "{82154420-0FBF-11D4-8313-005004526AB4}");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\" + Wow + @"OpenOffice.org\OpenOffice.org\3.2");
            // The URE and UNO locations both point at this test's directory.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + Wow + @"OpenOffice.org\Layers\URE\1").SetValue("UREINSTALLLOCATION", dir);
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + Wow + @"OpenOffice.org\UNO\InstallPath").SetValue("", dir);
        }

        static void Uninstall()
        {
            // Passing false means keys that are absent raise no error, so this runs safely on a
            // clean registry. Applications\swriter.exe is the key CreateApplication makes.
            foreach (string key in new[] { "Word.Application", ".doc", "Word.Document.8", "com.sun.star.ServiceManager", @"Applications\swriter.exe" })
                Registry.ClassesRoot.DeleteSubKeyTree(key, false);
            // This removes the user's own choice for .doc that SetDefaultApplication leaves
            // behind.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.doc", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Classes\Word.Application", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\" + Wow + "OpenOffice.org", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\" + Wow + "OpenOffice.org", false);
        }

        string NewFile(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>The user, in the Word window that opened last, closes its document.</summary>
        static void CloseInWord(bool save)
        {
            // The last running instance is the Word window opened most recently.
            ApplicationClass word = ApplicationClass.RunningInstances[ApplicationClass.RunningInstances.Count - 1];
            // Close takes ref object arguments. Missing.Value leaves the optional ones at their
            // defaults.
            object saveChanges = save, missing = Missing.Value;
            ((_Document)word.ActiveDocument).Close(ref saveChanges, ref missing, ref missing);
        }

        [Fact]
        public void WordListener_ReportsTheDocumentClosedBySavedState_WhenTheUserClosesIt()
        {
            InstallWord();
            string path = NewFile("report.doc", "first line");
            OfficeDocumentService service = OfficeDocumentService.CreateServiceFromFileName(path);
            IOfficeDocumentListener listener = service.CreateListener(path);
            DocumentCloseEventArg closed = null;
            listener.DocumentClose += (sender, arg) => closed = arg;
            listener.Open();

            // No close event may be raised before the user closes the document.
            Assert.Null(closed);
            CloseInWord(true);
            Assert.True(closed.SavedBeforClose);
            listener.Dispose();
        }

        [Fact]
        public void WordMerge_CombinesTheCopiesIntoTheOriginal()
        {
            InstallWord();
            string original = NewFile("plan.doc", "intro", "end");
            string copyA = NewFile("planA.doc", "intro", "from A", "end");
            string copyB = NewFile("planB.doc", "intro", "end", "from B");
            // "2" selects Word and "1" selects Writer, as
            // CurrentProgram_IsTheStoredOneWhenInstalled_ElseWordBeforeWriter shows.
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "2");

            OfficeDocumentService service = OfficeDocumentService.CreateMergeServiceFromFileName(original, mcm);
            IOfficeDocumentListener listener = service.Merge(original, new[] { copyA, copyB });
            bool closed = false;
            listener.DocumentClose += (sender, arg) => closed = true;
            listener.Open();
            CloseInWord(true);

            Assert.True(closed);
            // A's added line lands after "intro" and B's after "end", both in the original.
            Assert.Equal(new[] { "intro", "from A", "end", "from B" }, File.ReadAllLines(original));
            listener.Dispose();
        }

        [Fact]
        public void WriterMerge_LoadsOoImp30_AndReportsTheWindowClosing()
        {
            InstallWriter();
            string original = NewFile("notes.odt", "a");
            string copy = NewFile("notes-copy.odt", "a", "b");
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "1");

            OfficeDocumentService service = OfficeDocumentService.CreateMergeServiceFromFileName(original, mcm);
            IOfficeDocumentListener listener = service.Merge(original, new[] { copy });
            bool closed = false, quit = false;
            listener.DocumentClose += (sender, arg) => closed = true;
            listener.ApplicationQuit += (sender, arg) => quit = true;
            listener.Open();
            // This reaches the running office so the test can close its window the way a user
            // would.
            var factory = (XMultiServiceFactory)uno.util.Bootstrap.bootstrap().getServiceManager();
            var desktop = (XDesktop)factory.createInstance("com.sun.star.frame.Desktop");
            ((XCloseable)desktop.getCurrentFrame()).close(true);

            Assert.True(quit);
            Assert.True(closed);
        }

        [Fact]
        public void MergeService_IsNullForAFileTypeNoOfficeProgramTakes()
        {
            InstallWord();
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "2");
            // .bin and .exe go to no office program. .doc does while Word is installed, and after
            // Uninstall it does not.
            Assert.Null(OfficeDocumentService.CreateMergeServiceFromFileName(NewFile("image.bin", "x"), mcm));
            Assert.Null(OfficeDocumentService.CreateMergeServiceFromFileName(NewFile("tool.exe", "x"), mcm));
            Assert.NotNull(OfficeDocumentService.CreateMergeServiceFromFileName(NewFile("plan.doc", "x"), mcm));

            Uninstall();
            Assert.Null(OfficeDocumentService.CreateMergeServiceFromFileName(NewFile("plan.doc", "x"), mcm));
        }

        [Fact]
        public void MergeSettings_AreStoredUnderMcm_AndComeBack()
        {
            mcm.SetValue(MergeConfigManager.KEY_TEXT_EXT, ".md;.csv");
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "1");
            Initializer.SaveState(mcm);
            mcm.SetValue(MergeConfigManager.KEY_TEXT_EXT, "");
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "2");
            // An empty value reads back as the default ".txt;.rtf".
            Assert.Equal(".txt;.rtf", mcm.GetValue(MergeConfigManager.KEY_TEXT_EXT));

            Initializer.LoadState(mcm);
            Assert.Equal(".md;.csv", mcm.GetValue(MergeConfigManager.KEY_TEXT_EXT));
            Assert.Equal("1", mcm.GetValue(MergeConfigManager.KEY_MERGE_PROGRAM));
            // In the settings file the value is stored under an "mcm:" key.
            Assert.Equal(".md;.csv", new XMLConfigStorage(Path.Combine(dir, "settings.xml")).Get("mcm:TEXT_EXT"));
        }

        [Fact]
        public void CurrentProgram_IsTheStoredOneWhenInstalled_ElseWordBeforeWriter()
        {
            InstallWord();
            InstallWriter();
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "1");
            Assert.Equal(OfficeProgramType.Writer, mcm.CurrentOfficeProgram);
            Assert.Equal("True", mcm.GetValue("Writer/@current"));
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "2");
            Assert.Equal(OfficeProgramType.Word, mcm.CurrentOfficeProgram);
            // An unknown value falls back to Word when both programs are installed.
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "7");
            Assert.Equal(OfficeProgramType.Word, mcm.CurrentOfficeProgram);

            // Removing only Word.Application from HKCR is enough for Word to count as not
            // installed. The stored "2" then falls back to Writer.
            Registry.ClassesRoot.DeleteSubKeyTree("Word.Application");
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "2");
            Assert.Equal(OfficeProgramType.Writer, mcm.CurrentOfficeProgram);
            Assert.Equal("False", mcm.GetValue("Word/@installed"));

            Uninstall();
            Assert.Equal(OfficeProgramType.None, mcm.CurrentOfficeProgram);
        }

        [Fact]
        public void TextExtensions_AreTheDefaultsPlusTheValidConfiguredOnes()
        {
            InstallWriter();
            mcm.SetValue(MergeConfigManager.KEY_MERGE_PROGRAM, "1");
            // ".md" is valid. "csv" lacks a dot and ".tar.gz" has two, so the test expects both to
            // be dropped. Matching ignores case, as notes.MD and .RTF show.
            mcm.SetValue(MergeConfigManager.KEY_TEXT_EXT, ".md;csv;.tar.gz");
            string notes = NewFile("notes.MD", "x");

            OfficeDocumentService service = OfficeDocumentService.CreateMergeServiceFromFileName(notes, mcm);
            Assert.NotNull(service);
            Assert.True(service.IsTextFileExtension(".RTF", mcm));
            Assert.False(service.IsTextFileExtension("csv", mcm));
            Assert.False(service.IsTextFileExtension(".tar.gz", mcm));
            // data.csv gets no service because the "csv" entry was dropped.
            Assert.Null(OfficeDocumentService.CreateMergeServiceFromFileName(NewFile("data.csv", "x"), mcm));
        }

        [Fact]
        public void FindExecutable_TakesTheUsersChoiceBeforeTheRegisteredType_UntilItIsPutBack()
        {
            InstallWord();
            string path = NewFile("letter.doc", "x");
            Assert.Equal(@"C:\Program Files\Microsoft Office\OFFICE12\WINWORD.EXE", Windows.FileAssociationHelper.FindExecutable(path));

            string oldApp, oldProgId;
            Windows.FileAssociation.ApplicationInfo.CreateApplication(@"C:\OOo\swriter.exe");
            Windows.FileAssociation.ApplicationInfo.SetDefaultApplication(".doc", "swriter.exe", null, out oldApp, out oldProgId);
            Assert.Equal(@"C:\OOo\swriter.exe", Windows.FileAssociationHelper.FindExecutable(path));
            // Once the user's choice points at swriter.exe, no document service is made for the
            // .doc file.
            Assert.Null(OfficeDocumentService.CreateServiceFromFileName(path));

            // Passing back the old values puts the choice back. The out values return the choice
            // just replaced.
            Windows.FileAssociation.ApplicationInfo.SetDefaultApplication(".doc", oldApp, oldProgId, out oldApp, out oldProgId);
            Assert.Equal("swriter.exe", oldApp);
            Assert.NotNull(OfficeDocumentService.CreateServiceFromFileName(path));
        }
    }
}
