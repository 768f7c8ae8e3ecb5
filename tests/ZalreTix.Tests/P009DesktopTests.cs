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
        static string Run(string scenario)
        {
            string dir = Path.Combine(Path.GetTempPath(), "desk" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var r = ProgramRunner.Run("DesktopHost.exe", "\"" + dir + "\" " + scenario, 120000);
            foreach (string line in r.Output.Split('\n'))
                if (line.StartsWith("RESULT "))
                    return line.Substring(7).Trim();
            return r.Output.Substring(Math.Max(0, r.Output.Length - 3000));
        }

        [Fact]
        public void NewGroup_AnEmptyNameIsRefused_ThenTheGroupIsCreated()
        {
            Assert.Equal("box Message.group_name_invalid|groups 0|dialog Message.GroupEmpty|groups Team", Run("group"));
        }

        [Fact]
        public void FolderAndDocumentFromDisk_Properties_CheckOutAndIn()
        {
            // added: the folder with its file, the document; its properties view; checked out (no
            // program opens a .txt here), changed, checked in with a comment: a second version
            Assert.Equal("dialog Message.GroupEmpty|Specs 1 notes.txt|view SEFileView|dialog Message.CheckInConfirm|open with|out True"
                + "|comment Title.MessageBox.CheckIn|in True 2", Run("document"));
        }

        [Fact]
        public void MessageToAContact_IsWrittenAndSent()
        {
            Assert.Equal("editor|sent hello bob True", Run("message"));
        }

        [Fact]
        public void MainWindow_ConfigurationAndNotificationLog_Open()
        {
            Assert.Equal("window True True|open SEConfiguration|open NotificationLoggerForm", Run("settings"));
        }

        [Fact]
        public void SecondStart_LeavesAtOnce()
        {
            string home = Path.Combine(Path.GetTempPath(), "deskhome" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            using (Process first = Start(home))
            {
                try
                {
                    // the first start waits at the first-run wizard
                    string pidFile = Path.Combine(Path.GetTempPath(), "InstanceMutex-UI-ZalreTix.pid");
                    for (int i = 0; i < 300 && !(File.Exists(pidFile) && File.ReadAllText(pidFile) == first.Id.ToString()); i++)
                        Thread.Sleep(100);
                    using (Process second = Start(home))
                    {
                        Assert.True(second.WaitForExit(20000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    if (!first.HasExited)
                        first.Kill();
                }
            }
        }

        static Process Start(string home)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramRunner.OutDir, "ZalreTix.exe") + "\"")
            {
                UseShellExecute = false, WorkingDirectory = home, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process p = Process.Start(psi);
            p.OutputDataReceived += delegate { };
            p.ErrorDataReceived += delegate { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }
    }
}
