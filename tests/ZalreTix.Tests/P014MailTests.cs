using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other.
    /// </summary>
    [Collection("Server program")]
    public class P014MailTests
    {
        /// <summary>An SMTP server on 127.0.0.1 that keeps the one mail it receives.</summary>
        private static TcpListener SmtpSink(Action<string> received)
        {
            // Port 0 lets the system pick a free port; it is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 sink");
                    var data = new StringBuilder();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // After DATA, lines up to the lone "." are the mail. received runs before
                        // "250 ok" is sent, so the mail is stored before the host sees its send
                        // succeed.
                        if (line.StartsWith("DATA")) { writer.WriteLine("354 go"); while ((line = reader.ReadLine()) != "." && line != null) data.AppendLine(line); received(data.ToString()); writer.WriteLine("250 ok"); }
                        else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                        else writer.WriteLine("250 ok");
                    }
                }
                // Only one connection is served, so only one mail is kept.
                listener.Stop();
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>ServerHost --mail: the server behind its checks with its plug-ins loaded as the Started state does.</summary>
        private static string RunServerHost(int smtpPort)
        {
            string dir = Path.Combine(Path.GetTempPath(), "p014" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            var psi = new ProcessStartInfo("mono", "ServerHost.exe \"" + dir + "\" --mail " + smtpPort)
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.Combine(ProgramRunner.OutDir, "Server") };
            // HOME and TMPDIR point into the fresh directory, so the host's profile and temporary
            // files stay there.
            psi.EnvironmentVariables["HOME"] = dir;
            psi.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out"; // the plug-in reports its errors by Trace
            using (Process host = Process.Start(psi))
            {
                // Standard output is drained while the host runs; a full pipe would otherwise
                // stall it until the timeout.
                var read = host.StandardOutput.ReadToEndAsync();
                // After 90 s the host is killed; whatever it printed up to then is still returned.
                if (!host.WaitForExit(90000))
                    host.Kill();
                return read.Result;
            }
        }

        // bob's new document and check-in reach the plug-in as the server raises them; alice's own c.txt does not
        [Fact]
        public void Digest_OfAnotherPeersNewDocumentAndCheckIn_IsMailedWithADate_NotTheUsersOwn()
        {
            string mail = null;
            TcpListener sink = SmtpSink(m => mail = m);
            RunServerHost(((IPEndPoint)sink.LocalEndpoint).Port);
            Assert.NotNull(mail);
            // A four-digit year and an hh:mm:ss time come before each digest line.
            Assert.Matches(@" \d{4} \d\d:\d\d:\d\d - doc_created \(report.txt, bob\)", mail);
            Assert.Contains("doc_checkin (report.txt(v1), bob, second draft)", mail);
            Assert.Contains("Mail.ZalreTix.Location: Team/Plans/report.txt", mail);
            Assert.DoesNotContain("c.txt", mail);
        }

        [Fact]
        public void Digest_ToAClosedSmtpPort_IsReportedAsASendFailure()
        {
            // A free port is taken and released at once, so the connection to it is refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Contains("Message.Mail.Send.Fail", RunServerHost(port));
        }
    }
}
