using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Com.DrareNor.Updater;
using Com.DrareNor.Updater.Model;
using Com.DrareNor.Updater.Utils;
using ICSharpCode.SharpZipLib.Zip;
using UpdaterInterfaces;
using Xunit;

namespace ZalreTix.Tests
{
    /// <summary>TallaVik.exe (019 + 039): version check, download, package check, apply.</summary>
    public class P019TallaVikTests : IDisposable
    {
        /// <summary>Local update server: a version file per path and a package.</summary>
        sealed class UpdateServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public readonly List<string> Requested = new List<string>();
            public readonly string Root;

            public UpdateServer()
            {
                // HttpListener cannot bind port 0, so a free port is found with a TcpListener and
                // released first.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Root = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Root);
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Version(string name, string version, string config)
            {
                // A version file announcing version and config whose package URL is this server's
                // /ZalreTix.update.
                Files["/" + name] = Encoding.UTF8.GetBytes("<SE><Update version=\"" + version + "\" config=\"" + config
                    + "\"><url>" + Root + "ZalreTix.update</url></Update></SE>");
                return Root + name;
            }

            void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once the listener is closed, which ends the serving
                    // thread.
                    try { ctx = listener.GetContext(); } catch { return; }
                    // Requested is filled by both the server and the proxy threads and read by the
                    // test, hence the lock.
                    lock (Requested) Requested.Add(ctx.Request.Url.AbsolutePath);
                    byte[] body;
                    // An unknown path gets 404 with an empty body.
                    ctx.Response.StatusCode = Files.TryGetValue(ctx.Request.Url.AbsolutePath, out body) ? 200 : 404;
                    if (body != null) ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }

            public void Dispose() { listener.Close(); }

            /// <summary>
            /// A proxy on this machine answering every address from the same files; its address.
            /// </summary>
            public string Proxy()
            {
                var proxy = new TcpListener(IPAddress.Loopback, 0);
                proxy.Start();
                new Thread(() =>
                {
                    while (true)
                        using (TcpClient client = proxy.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream);
                            // A proxy receives the absolute URI in the request line; only its path
                            // is used, so any host maps to Files.
                            string path = new Uri(reader.ReadLine().Split(' ')[1]).AbsolutePath;
                            // Skips the request headers up to the blank line.
                            while (reader.ReadLine().Length > 0) { }
                            lock (Requested) Requested.Add(path);
                            byte[] body;
                            Files.TryGetValue(path, out body);
                            body = body ?? new byte[0];
                            // An empty or missing file is answered as 404.
                            byte[] head = Encoding.ASCII.GetBytes((body.Length > 0 ? "HTTP/1.0 200 OK" : "HTTP/1.0 404 Not Found")
                                + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }) { IsBackground = true }.Start();
                return "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/";
            }
        }

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own directory and server.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "tallavik" + Guid.NewGuid().ToString("N"));
        readonly UpdateServer server = new UpdateServer();

        public P019TallaVikTests()
        {
            Directory.CreateDirectory(dir);
            // UpdaterInfo.Get() is shared, so the installed version is reset to 1.0 for every
            // test.
            UpdaterInfo.Get().CurrentVersion = "1.0";
            server.Files["/ZalreTix.update"] = Package(new[] { "updates.check", "updates.sign", "a.dll.new" });
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>A package as the vendor builds it, signed with a key that is not the vendor's.</summary>
        static byte[] Package(string[] entries)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                foreach (string name in entries)
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    // updates.check declares version 2.0; every other entry except updates.sign
                    // just holds "new".
                    byte[] data = Encoding.ASCII.GetBytes(name == "updates.sign" ? Convert.ToBase64String(new byte[128])
                        : name == "updates.check" ? "#version=2.0\n" : "new");
                    zip.Write(data, 0, data.Length);
                }
            }
            return ms.ToArray();
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Polls every 100 ms up to ms, then checks once more so the result reflects the last
        /// state.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int ms = 30000)
        {
            for (int i = 0; i < ms / 100 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void Update_FindsNewVersionDownloadsPackageThenStopsAtTheServiceStep()
        {
            string url = server.Version("version.xml", "2.0", "beta");
            var main = new Thread(() => ProgramRunner.CallMain("TallaVik.exe", "--update", url));
            // The updater's forms need a single-threaded apartment thread.
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            Form form = OpenForm("EDSUpdaterForm");
            Assert.NotNull(form);
            string log = null;
            // The form belongs to the main thread, so its controls are used only through Invoke.
            form.Invoke((MethodInvoker)delegate { Field<Button>(form, "updateBtn").PerformClick(); });
            bool done = WaitFor(() => (log = (string)form.Invoke((Func<string>)(() => Field<RichTextBox>(form, "logTb").Text))).Contains("Message.UpdateFailed"));
            form.Invoke((MethodInvoker)form.Close);
            main.Join(10000);

            Assert.True(done, log);
            Assert.Contains("Message.UpdateAvailable", log);
            Assert.Contains("/ZalreTix.update", server.Requested);
            // Mono has no ServiceController.GetServices: the step stopping ZalreTixService fails before the package is opened
            Assert.Contains("not implemented", log);
        }

        static Form OpenForm(string name)
        {
            Form form = null;
            WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == name)) != null);
            return form;
        }

        [Fact]
        public void Upgrade2Pro_LicenceShownAndAccepted_TheUpgradeAsksItsAddress()
        {
            // the upgrade's address is fixed: the updater's proxy setting points it at this machine, which
            // has no version there (with one, the upgrade applies the package as an update, whose first step
            // stops the programs named ZalreTix of the machine)
            ProxyHelper.SetProxyConfiguration(server.Proxy());
            try
            {
                var main = new Thread(() => ProgramRunner.CallMain("TallaVik.exe", "--upgrade2pro"));
                main.SetApartmentState(ApartmentState.STA);
                main.Start();
                Form upgrade = OpenForm("UpgradeForm");
                Assert.NotNull(upgrade);
                upgrade.BeginInvoke((MethodInvoker)delegate { Field<Button>(upgrade, "upgradeBtn").PerformClick(); });
                Form licence = OpenForm("LicenseForm");
                Assert.NotNull(licence);
                string text = null;
                WaitFor(() => (text = (string)licence.Invoke((Func<string>)(() => Field<RichTextBox>(licence, "licenseRtb").Text))).Length > 0, 5000);
                licence.Invoke((MethodInvoker)delegate
                {
                    Field<CheckBox>(licence, "acceptCB").Checked = true;
                    Field<Button>(licence, "nextBtn").PerformClick();
                });
                string task = null;
                bool done = WaitFor(() => (task = (string)upgrade.Invoke((Func<string>)(() => Field<Label>(upgrade, "lblCurrentTask").Text))).Contains("Error.Look4Version"));
                WaitFor(() => (bool)upgrade.Invoke((Func<bool>)(() => Field<Button>(upgrade, "closeBtn").Enabled)), 5000);
                upgrade.Invoke((MethodInvoker)delegate { Field<Button>(upgrade, "closeBtn").PerformClick(); });
                Assert.True(main.Join(10000));
                Assert.Contains("licence agreement", text);
                Assert.True(done, task);
                Assert.Contains("/updates/v2/upgrade2pro.php", server.Requested);
            }
            finally
            {
                // The proxy setting is reset even on failure so later tests connect directly.
                ProxyHelper.SetProxyConfiguration("none");
            }
        }

        [Fact]
        public void HasNewVersionAvailable_ComparesVersionAndEdition()
        {
            var updater = new ZalreTixUpdater();
            Assert.Equal(server.Root + "ZalreTix.update", updater.HasNewVersionAvailable(server.Version("new.xml", "2.0", "beta")));
            // the installed edition: ZalreTix.Server.dll's AssemblyConfiguration, else "beta"
            string edition = updater.CurrentUpdateInfo.CurrentConfiguration;
            // With the same edition, equal or older versions offer nothing.
            Assert.Null(updater.HasNewVersionAvailable(server.Version("same.xml", "1.0", edition)));
            Assert.Null(updater.HasNewVersionAvailable(server.Version("old.xml", "0.9", edition)));
            // another edition on the server is taken even when not newer
            Assert.NotNull(updater.HasNewVersionAvailable(server.Version("pro.xml", "1.0", "professional")));

            // the intermediate updates still newer than the installed version come first, in order
            server.Files["/deps.xml"] = Encoding.UTF8.GetBytes("<SE><Update version=\"2.0\"><url>u2</url><Dependencies>"
                + "<Update version=\"1.10\"><url>u110</url></Update><Update version=\"0.9\"><url>u09</url></Update>"
                + "<Update version=\"1.2\"><url>u12</url></Update></Dependencies></Update></SE>");
            // The top-level URL is returned. Dependencies newer than 1.0 stay in listed order
            // (1.10, then 1.2), 0.9 is dropped, and the count includes the top update: 3.
            Assert.Equal("u2", updater.HasNewVersionAvailable(server.Root + "deps.xml"));
            UpdateInfo step = updater.CurrentUpdateInfo.GetFirstUpdateInfo();
            var urls = new List<string>();
            for (; step != null; step = step.GetNextUpdateInfo()) urls.Add(step.URL);
            Assert.Equal("u110,u12,u2", string.Join(",", urls));
            Assert.Equal(3, updater.CurrentUpdatesCount);
        }

        [Fact]
        public void HasNewVersionAvailable_OffersVersionWithTwoDigitPart()
        {
            // 1.10 is newer than 1.9 only when parts are compared as numbers (10 > 9); as text
            // "1.10" sorts before "1.9".
            UpdaterInfo.Get().CurrentVersion = "1.9";
            var updater = new ZalreTixUpdater();
            // This first call only fills CurrentUpdateInfo so the installed edition can be read.
            updater.HasNewVersionAvailable(server.Version("probe.xml", "1.9", "beta"));
            string edition = updater.CurrentUpdateInfo.CurrentConfiguration;
            Assert.Equal(server.Root + "ZalreTix.update", updater.HasNewVersionAvailable(server.Version("new.xml", "1.10", edition)));
        }

        [Fact]
        public void ProxyLoginSavedWithLongPassword_IsUsedForTheProxy()
        {
            // as the proxy login box saves it, under the proxy's host
            CredentialHelper.SaveCredentials("Proxy_[127.0.0.1]", new NetworkCredential("someone", "a pass phrase of some forty characters"));
            ProxyHelper.SetProxyConfiguration(server.Proxy());
            try
            {
                // Any URL is sent through the configured proxy, whose host names the saved login.
                var creds = (NetworkCredential)ProxyHelper.GetProxyFromConfig(new Uri("http://www.updates.example/")).Credentials;
                Assert.Equal("a pass phrase of some forty characters", creds.Password);
            }
            finally
            {
                ProxyHelper.SetProxyConfiguration("none");
            }
        }

        [Theory]
        [InlineData("updates.check,updates.sign,a.dll.new", "Error.CorruptFile")]
        [InlineData("updates.check,a.dll.new", "Error.InvalidUpdate")]
        [InlineData("updates.check,updates.sign,../escaped.dll.new", "Error.InvalidUpdate")]
        public void Update_RefusesPackageItCannotVerify(string entries, string error)
        {
            var updater = new ZalreTixUpdater();
            updater.HasNewVersionAvailable(server.Version("version.xml", "2.0", "beta"));
            string package = Path.Combine(dir, "ZalreTix.update");
            File.WriteAllBytes(package, Package(entries.Split(',')));
            updater.UpdateFilePath = package;

            var ex = Assert.Throws<InvalidDataException>(() => updater.Update(updater.CurrentUpdateInfo));
            Assert.Equal(error, ex.Message);
            // A refused package writes nothing, neither into BaseDir nor outside it through "../".
            Assert.False(File.Exists(Path.Combine(updater.CurrentUpdateInfo.BaseDir, "a.dll")));
            Assert.False(File.Exists(Path.Combine(updater.CurrentUpdateInfo.BaseDir, "escaped.dll.new")));
        }

        /// <summary>Runs Perform, then on failure Rollback, of the internal ApplyTask as Update does.</summary>
        static void Apply(UpdateInfo info)
        {
            Type type = typeof(ZalreTixUpdater).Assembly.GetType("Com.DrareNor.Updater.Tasks.ApplyTask");
            object task = Activator.CreateInstance(type, info);
            // Reflection wraps the task's exception; it is unwrapped after Rollback so callers see
            // the IOException itself.
            try { type.GetMethod("Perform").Invoke(task, null); }
            catch (TargetInvocationException e)
            {
                type.GetMethod("Rollback").Invoke(task, null);
                throw e.InnerException;
            }
        }

        static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        [Fact]
        public void Apply_ReplacesNewFilesAndRollsBackWhenOneMoveFails()
        {
            var info = new UpdateInfo { BaseDir = Path.Combine(dir, "app"), TmpDir = Path.Combine(dir, "tmp"), CurrentSaveDir = Path.Combine(dir, "save") };
            Write(Path.Combine(info.BaseDir, "a.dll"), "old");
            Write(Path.Combine(info.BaseDir, "sub", "b.dll"), "old");
            Write(Path.Combine(info.TmpDir, "a.dll.new"), "new");
            Write(Path.Combine(info.TmpDir, "c.dll.new"), "new");
            Write(Path.Combine(info.TmpDir, "sub", "b.dll.new"), "new");
            Write(Path.Combine(info.TmpDir, "added", "d.dll.new"), "new");
            Apply(info);
            Assert.Equal("new", File.ReadAllText(Path.Combine(info.BaseDir, "a.dll")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(info.BaseDir, "sub", "b.dll")));
            Assert.True(File.Exists(Path.Combine(info.BaseDir, "added", "d.dll")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(info.CurrentSaveDir, "a.dll")));
            // A file with no earlier version leaves an "Add_" marker in the save directory instead
            // of a backup copy.
            Assert.True(File.Exists(Path.Combine(info.CurrentSaveDir, "Add_c.dll.txt")));

            // second update: the backup of sub/b.dll cannot be made, the files already replaced come back
            info.CurrentSaveDir = Path.Combine(dir, "save2");
            Write(Path.Combine(info.TmpDir, "a.dll.new"), "newer");
            Write(Path.Combine(info.TmpDir, "e.dll.new"), "newer");
            Write(Path.Combine(info.TmpDir, "sub", "b.dll.new"), "newer");
            // A file already at the backup path of sub/b.dll makes that backup fail partway
            // through the update.
            Write(Path.Combine(info.CurrentSaveDir, "sub", "b.dll"), "in the way");
            Assert.ThrowsAny<IOException>(() => Apply(info));
            // After Rollback, a.dll is back to the first update's content, and e.dll, added by
            // this update, is gone.
            Assert.Equal("new", File.ReadAllText(Path.Combine(info.BaseDir, "a.dll")));
            Assert.False(File.Exists(Path.Combine(info.BaseDir, "e.dll")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(info.BaseDir, "sub", "b.dll")));
        }
    }
}
