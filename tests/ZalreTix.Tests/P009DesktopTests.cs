/*
 * Runs the desktop program's scenarios as separate mono processes and checks one result string per
 * scenario. Run makes a fresh temporary folder and starts DesktopHost.exe through Start, with the
 * scenario name as argument and the folder as working folder and HOME. It reads standard output to
 * the end and appends the standard error lines that Start collects into the static errors field.
 * It returns the text after the first "RESULT " marker, or the output's last 3000 characters when
 * there is none. SecondStart_LeavesAtOnce starts ZalreTix.exe itself twice on one HOME and checks
 * that the second start ends while the first keeps running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>
    /// The desktop program ZalreTix.exe (009 ZalreTix1_1 with 043): its jobs run behind the licence
    /// and time-bomb checks by out/DesktopHost.exe (the core, the tray form SESrv and the main window
    /// SEUIMain as SESrv opens it), one scenario a run, the boxes it shows answered; the program
    /// itself for its start.
    /// </summary>
    public class P009DesktopTests
    {
        /// <summary>
        /// One scenario on a new data folder, the folder its working folder and HOME (the registry
        /// Mono keeps there).
        /// </summary>
        static string Run(string scenario, string lang = null)
        {
            // The name carries a new Guid in "N" form (32 hex digits, no dashes), so each run gets
            // an empty folder of its own.
            string dir = Path.Combine(Path.GetTempPath(), "desk" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The folder is quoted as the first argument so a temporary path with spaces stays one
            // argument; the scenario name follows it.
            using (Process p = Start("DesktopHost.exe", "\"" + dir + "\" " + scenario, dir, lang))
            {
                // ReadToEnd returns only once the process closes its standard output, so the wait
                // below mostly bounds the exit itself.
                string output = p.StandardOutput.ReadToEnd();
                // The limit is 120000 ms, two minutes; its result is not checked, so the output
                // read so far is used either way.
                p.WaitForExit(120000);
                // Appending standard error puts an exception's text into the returned string when
                // the scenario prints no RESULT line.
                output += errors;
                // the services print without a line end now and then: the result may follow on its line
                foreach (string line in output.Split('\n'))
                    if (line.Contains("RESULT "))
                        return line.Substring(line.IndexOf("RESULT ") + 7).Trim();
                // Example: 5000 characters of output give the last 3000; shorter output comes back
                // whole, as Math.Max keeps the start at 0. Assert.Equal then shows this tail as
                // the actual value.
                return output.Substring(Math.Max(0, output.Length - 3000));
            }
        }

        [Fact]
        public void FirstStart_Wizard_RefusesAnEmptyNameOrDescriptionAndDifferentPasswords_CreatesTheProfile()
        {
            // Each '|' part is one step the scenario printed, in order: the three box parts are
            // the refusals the wizard shows before OK creates the profile.
            Assert.Equal("env False|box Message.user_name_invalid|box Message.descr_required|box Message.PasswordsDiffer"
                + "|OK True alice True grp_new", Run("wizard"));
        }

        [Fact]
        public void FirstStart_WizardCancelled_TheProgramEnds()
        {
            Assert.Equal("wizard|closed True", Run("cancel"));
        }

        [Fact]
        public void NewGroup_AnEmptyNameIsRefused_ThenTheGroupIsCreated_ANoticeNotToBeAskedAgainIsNot()
        {
            Assert.Equal("box Message.group_name_invalid|groups 0|dialog Message.GroupEmpty|groups Team|selected 1|groups 2", Run("group"));
        }

        [Fact]
        public void DataFolderSelection_TheFolderDialogCancelled_TheFolderStays()
        {
            Assert.Equal("folder dialog|path True new True", Run("pathcancel"));
        }

        [Fact]
        public void FolderAndDocumentFromDisk_Properties_CheckOutAndIn()
        {
            // added: the folder with its file, the document; its properties view; checked out (no
            // program opens a .txt here), changed, checked in with a comment: a second version
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|Specs 1 notes.txt|view SEFileView|open with|out True"
                + "|comment Title.MessageBox.CheckIn|in True 2", Run("document"));
        }

        [Fact]
        public void MessageToAContact_IsWrittenAndSent()
        {
            Assert.Equal("editor|sent hello bob True", Run("message"));
        }

        [Fact]
        public void Profile_ANewNameIsSaved_ThePictureStays()
        {
            Assert.Equal("box Message.Profil.Modified|name alice2 picture True", Run("profile"));
        }

        [Fact]
        public void MainWindow_ConfigurationAndNotificationLog_Open_OKClosesTheSettings()
        {
            Assert.Equal("window True True|open SEConfiguration|open NotificationLoggerForm|OK True", Run("settings"));
        }

        [Fact]
        public void NotificationPage_DisableAll_CancelLeavesTheSetting_OKWritesIt()
        {
            Assert.Equal("cancel True enabled True|reopened False|OK True enabled False|unchecked boxes True|cancel enabled False",
                Run("notifcancel"));
        }

        // the scenarios below start as the program does behind its checks (SESrv's own start): the
        // search index, the notifier and the tray's state are there

        [Fact]
        public void Search_AnEmptyTextIsRefused_PartOfANameAndAWordOfAContentFindTheDocument()
        {
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|box Search.FieldEmpty|found : -"
                + "|found budg: budget.ods|found harbour: budget.ods|unmarked 0", Run("search"));
        }

        [Fact]
        public void Archive_TheZipIsWrittenAndItsEndShown_DeleteArchivesFirstThenDeletesTheGroup()
        {
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|box Message.Confirm.ArchiveGrp (Team)"
                + "|box Message.ArchivegroupFinished (Team)|zip notes.txt|box Message.Confirm.Destroy (Team)|box Message.Confirm.ArchiveGrp"
                + "|box Message.ArchivegroupFinished (Team)|zip notes.txt|groups 0", Run("archive"));
        }

        [Fact]
        public void Delete_TheArchiveCannotBeWritten_TheGroupStays()
        {
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|box Message.Confirm.Destroy (Team)|box Message.Confirm.ArchiveGrp"
                + "|groups 1", Run("archivefail"));
        }

        [Fact]
        public void GroupSelectedInTheTree_ShowsItsNodes_TheUsersNodeMenuModifiesAndDeletesTheGroup()
        {
            Assert.Equal("dialog Message.GroupEmpty|Team: Label.Content,Title.Users|Menu.Modif.Group SEGroupPanelView"
                + "|box Message.Confirm.Destroy (Team)|box Message.Confirm.ArchiveGrp|Menu.Del.Group SEGroupPanelView|groups 0", Run("usersnode"));
        }

        [Fact]
        public void AcceptedContact_IsOfferedAMessageItsIconAndTheNewGroupsMembers()
        {
            Assert.Equal("menu Menu.SendMsg.User,Menu.Delete.User|icon image.User.Normal.Offline|members alice,bob", Run("contact"));
        }

        [Fact]
        public void NewGroup_IsNotifiedShownAndLogged_TheSettingsPageHidesItsNotification()
        {
            // the page unchecks group_created (bit 0 of the groups' mask): the next one is logged, not shown
            Assert.Equal("dialog Message.GroupEmpty|shown group_created logged 1|page ConfigNotificationPlugin|saved 1022 True"
                + "|shown False logged 2", Run("notify"));
        }

        [Fact]
        public void Help_TipsAndLicence_AreShown()
        {
            // the tips of the user's language (English)
            Assert.Equal("tips 3 True|licence ZalreTix - licence agreement", Run("help", "en_US.UTF-8"));
        }

        [Fact]
        public void DeleteToTheBin_LeavesTheListForTheBin_RestoreBringsItBack_NoProgressWindowStays()
        {
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|list notes.txt|box se_confirm_suppr_msg|list  bin notes.txt progress 0"
                + "|box se_confirm_msg|list notes.txt bin 0 progress 0", Run("bin"));
        }

        [Fact]
        public void DeleteInASubFolder_TheBinShowsTheFolderHoldingIt_ItsMenuRestoresItAsAListItem_NoProgressWindowStays()
        {
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|box se_confirm_suppr_msg|bin Plans,notes.txt progress 0"
                + "|menu Menu.Undelete,Menu.Destroy|box se_confirm_msg|restored True bin 0 progress 0 tree Plans 0", Run("binfolder"));
        }

        [Fact]
        public void UndoCheckOut_AfterACheckIn_TheFileHoldsTheCheckedInContent()
        {
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|open with|comment Title.MessageBox.CheckIn|open with"
                + "|box doc_checkout_cancel (notes.txt)|undone True the harbour project, v2", Run("undo"));
        }

        [Fact]
        public void ValidateAnOlderRelease_AfterACheckIn_MakesTheNextVersionFromIt()
        {
            Assert.Equal("dialog Message.GroupEmpty|dialog Message.CheckInConfirm|open with|comment Title.MessageBox.CheckIn|validate True"
                + "|releases 3 version 2 validation_of (0, alice)", Run("validate"));
        }

        [Fact]
        public void SecondStart_LeavesAtOnce()
        {
            string home = Path.Combine(Path.GetTempPath(), "deskhome" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            using (Process first = Start("ZalreTix.exe", "", home))
            {
                // The empty handler with BeginOutputReadLine drains the redirected output, so the
                // child is not held up on a full pipe while the test waits.
                first.OutputDataReceived += delegate { };
                first.BeginOutputReadLine();
                try
                {
                    // the first start waits at the first-run wizard
                    string pidFile = Path.Combine(Path.GetTempPath(), "InstanceMutex-UI-ZalreTix.pid");
                    // Polls up to 300 times at 100 ms, about 30 seconds, until the pid file exists
                    // and holds the first process's id; only then is the second start checked
                    // against a running first one.
                    for (int i = 0; i < 300 && !(File.Exists(pidFile) && File.ReadAllText(pidFile) == first.Id.ToString()); i++)
                        Thread.Sleep(100);
                    using (Process second = Start("ZalreTix.exe", "", home))
                    {
                        second.OutputDataReceived += delegate { };
                        second.BeginOutputReadLine();
                        // The second start must end by itself within 20 seconds and report exit
                        // code 0.
                        Assert.True(second.WaitForExit(20000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    // The first process still running shows the second start did not replace it.
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // Kill in finally so the first start, which would otherwise wait at its
                    // wizard, is ended also when an assertion above throws.
                    if (!first.HasExited)
                        first.Kill();
                }
            }
        }

        /// <summary>
        /// Holds the standard error lines of the process Start launched last; Start resets it, so
        /// Run reads only the errors of its own process.
        /// </summary>
        static string errors;

        static Process Start(string exe, string arguments, string home, string lang = null)
        {
            // Each program runs under mono from ProgramRunner.OutDir; the executable's path is
            // quoted and the arguments follow as given.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramRunner.OutDir, exe) + "\" " + arguments)
            {
                UseShellExecute = false, WorkingDirectory = home, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // HOME pointed at the given folder keeps each process's per-user files apart from
            // other runs and from the test process.
            psi.EnvironmentVariables["HOME"] = home;
            // MONO_IOMAP=all makes Mono resolve file paths without regard to case and accept
            // backslashes, for Windows-style paths the program may use.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // LANG is set only when asked for, as the help test does for English tips; otherwise
            // the inherited value stays.
            if (lang != null)
                psi.EnvironmentVariables["LANG"] = lang;
            Process p = Process.Start(psi);
            // The reset comes before error reading starts, so no line of this process is lost to
            // it.
            errors = "";
            // Lines arrive on another thread; e.Data is null at the end of the stream, which
            // appends one empty line.
            p.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { errors += e.Data + "\n"; };
            p.BeginErrorReadLine();
            return p;
        }
    }
}
