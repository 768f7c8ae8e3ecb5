using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using CeLib;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.MRemoting;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;
using SEInterfaces.MsgBox.NewUI;
using SEInterfaces.SearchEngine;
using ZalreTix1_1;
using ZalreTix1_1.ServerForms;
using ZalreTix1_1.UI;

namespace ZalreTix.Tests
{
    /// <summary>
    /// DesktopHost &lt;data folder&gt; &lt;scenario&gt;: the desktop program behind its licence and
    /// time-bomb checks: the core started as SESrv starts it on a new database, the tray form
    /// (SESrv), the main window as SESrv.ShowHMI opens it (SkinnableBox holding SEUIMain), then the
    /// scenario through the window's commands, views and nodes. The boxes the program shows are
    /// answered (first button; a message editor gets a text) and their messages kept. Prints
    /// "RESULT " and what it saw.
    /// DesktopHost &lt;folder&gt; window &lt;seconds&gt;: the program as the user has it past those
    /// checks (see StartProgram), on the profile of &lt;folder&gt;/data; the tray form and the main
    /// window stay open the given seconds for the user, boxes and all; a last "--peer" adds the peer "b"
    /// (CoreStart.SecondPeer), an accepted contact.
    /// </summary>
    static class DesktopHost
    {
        static readonly List<string> seen = new List<string>();
        // the button a box is answered with, by the start of its message (else its first)
        static readonly Dictionary<string, string> answers = new Dictionary<string, string>();
        static string dir;
        static IPeer me;
        static SESrv srv;
        static SEUIMain main;
        static Form window;

        [STAThread]
        static void Main(string[] args)
        {
            dir = args[0];
            if (Array.IndexOf(new[] { "window", "search", "archive", "archivefail", "usersnode", "contact", "bin", "validate", "undo", "binfolder" }, args[1]) >= 0)
            {
                StartProgram(args[1], args.Length > 2 ? int.Parse(args[2]) : 0, Array.IndexOf(args, "--peer") > 2);
                return;
            }
            // a box nobody answers would hold the run: after 90 s what was seen is printed
            new Thread(() =>
            {
                Thread.Sleep(90000);
                Console.WriteLine("RESULT " + string.Join("|", seen.ToArray()) + "|timeout");
                Leave();
            }) { IsBackground = true }.Start();
            if (args[1] == "wizard")
            {
                Wizard();
                return;
            }
            if (args[1] == "cancel")
            {
                // the program's own start (SESrv's Load) on a new user: the wizard is cancelled
                srv = new SESrv(true, false);
                System.Windows.Forms.Timer cancel = new System.Windows.Forms.Timer { Interval = 200 };
                cancel.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast().ToList())
                        if (f is ZalreTix1_1.Wizard.WizardForm && f.Visible)
                        {
                            seen.Add("wizard");
                            f.DialogResult = DialogResult.Cancel;
                        }
                };
                cancel.Start();
                Application.Run(srv);
                seen.Add("closed " + srv.IsDisposed);
                Console.WriteLine("RESULT " + string.Join("|", seen.ToArray()));
                Leave();
            }
            StartCore();
            srv = new SESrv(true, false);
            IDynamicFormContainer container = UIManager.CreateUI();
            window = container.Form;
            main = (SEUIMain)container.Content;
            main.Service = srv;
            main.InitSECore(VirtualSpaceServiceSingleton.Get(), PeerServiceSingleton.Get(), GroupServiceSingleton.Get(),
                DocumentServiceSingleton.Get(), FolderServiceSingleton.Get(), Directory.CreateDirectory(Path.Combine(dir, "history")).FullName,
                Data.IncomingDirectoryPath, LicenseManager());
            UILogic.FormCreatorProvider.MainWindow = window;

            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
            answer.Tick += delegate { AnswerBoxes(); };
            answer.Start();
            window.Shown += delegate
            {
                try
                {
                    Run(args[1]);
                }
                catch (Exception ex)
                {
                    seen.Add("EXCEPTION " + ex);
                }
                Console.WriteLine("RESULT " + string.Join("|", seen.ToArray()));
                Leave();
            };
            Application.Run(window);
        }

        /// <summary>
        /// Ends the run once its result is out (under Mono, closing the forms and services at exit
        /// may hang or fail after it).
        /// </summary>
        static void Leave()
        {
            // a second peer (--peer) ends with it
            File.WriteAllText(Path.Combine(dir, "a.done"), "");
            Console.Out.Flush();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// A new user's first start, as SESrv.InitPrimaryLayer makes it: the object space, then the
        /// first-run wizard when the data folder holds no profile. Its pages are filled in and
        /// moved through with their Next buttons (the profile's rules refuse an empty name, an empty
        /// description and passwords that differ).
        /// </summary>
        static void Wizard()
        {
            ObjectServiceSingleton.Init(Assembly.Load("mapping"));
            VirtualSpaceServiceSingleton.Get().InitService();
            srv = new SESrv(true, false);
            ZalreTix1_1.Wizard.WizardForm frm = new ZalreTix1_1.Wizard.WizardForm();
            seen.Add("env " + frm.IsEnvOK());
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
            answer.Tick += delegate { AnswerBoxes(); };
            answer.Start();
            frm.Shown += delegate
            {
                FillWizard(frm, 1, new[] { "", "Alice", "a", "a" }, new[] { "alice", "", "a", "a" },
                    new[] { "alice", "Alice", "a", "b" }, new[] { "alice", "Alice", "a", "a" });
            };
            seen.Add(frm.ShowDialog() + " " + (frm.SEFolderPath == Path.Combine(dir, "data")) + " " + frm.NewProfile.Name
                + " " + File.Exists(Path.Combine(dir, "data", "SEDB.sdf")) + " " + frm.ZalreTixStartOption);
            Console.WriteLine("RESULT " + string.Join("|", seen.ToArray()));
            Leave();
        }

        /// <summary>
        /// The wizard's pages as a new user fills them: the data folder &lt;folder&gt;/data, the
        /// profiles (name, description, password twice) tried in turn, the first action of that index.
        /// </summary>
        static void FillWizard(Form frm, int firstAction, params string[][] profiles)
        {
            Next(frm);
            Fields(frm)[0].Text = Path.Combine(dir, "data");
            Next(frm);
            foreach (string[] profile in profiles)
            {
                for (int i = 0; i < 4; i++)
                    Fields(frm)[i].Text = profile[i];
                Next(frm);
            }
            Next(frm);
            Find<ListBox>(Page(frm), null).SelectedIndex = firstAction;
            Next(frm);
        }

        /// <summary>
        /// The program's start as SESrv makes it (Application.Run of the tray form: its Load takes
        /// the licence manager, the profile of the data folder &lt;folder&gt;/data — the first-run
        /// wizard when there is none —, the remote server and InitSEComponents, which starts the
        /// monitor). The licence and time-bomb checks are in SESrv's handler of the monitor's first
        /// announcement of the local peer (PeerMonitor_MonitoringStateChanged, once): that
        /// announcement is marked as taken for it, and the start goes on from the point after the
        /// checks (AfterChecks). "window" leaves the program to the user for the seconds; a
        /// scenario runs in the window, its boxes answered and the wizard filled in.
        /// </summary>
        static void StartProgram(string scenario, int seconds, bool peer)
        {
            if (Directory.Exists(Path.Combine(dir, "data")))
                AppConfigManager.UserDataPath = Path.Combine(dir, "data");
            srv = new SESrv(true, false);
            Member("m_srvLoaded").SetValue(srv, 1);
            int started = 0;
            Com.EltaNex.Common.Global.PeerMonitor.PeerMonitoringStateChanged += delegate(object sender, MonitorStateEventArgs e)
            {
                if (e.IsMonitored && e.Id == Data.PeerId && Interlocked.Exchange(ref started, 1) == 0)
                    srv.BeginInvoke((MethodInvoker)delegate
                    {
                        AfterChecks();
                        window = (Form)Member("m_hmi").GetValue(srv);
                        main = FindAll<SEUIMain>(window).First();
                        me = PeerServiceSingleton.Get().Local;
                        Console.WriteLine("started: tray and window open");
                        if (scenario == "window")
                        {
                            if (peer)
                                new Thread(() =>
                                {
                                    // b anew: what a run before left in the folder goes (the profile in data stays)
                                    File.Delete(Path.Combine(dir, "a.done"));
                                    File.Delete(Path.Combine(dir, "b.id"));
                                    if (Directory.Exists(Path.Combine(dir, "b")))
                                        Directory.Delete(Path.Combine(dir, "b"), true);
                                    CoreStart.SecondPeer(dir, Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "P2PHost.exe"));
                                }) { IsBackground = true }.Start();
                            System.Windows.Forms.Timer end = new System.Windows.Forms.Timer { Interval = 1000 * seconds };
                            end.Tick += delegate { Console.WriteLine("RESULT window closed after " + seconds + " s"); Leave(); };
                            end.Start();
                        }
                        else
                            srv.BeginInvoke((MethodInvoker)delegate
                            {
                                try
                                {
                                    Run(scenario);
                                }
                                catch (Exception ex)
                                {
                                    seen.Add("EXCEPTION " + ex);
                                }
                                Console.WriteLine("RESULT " + string.Join("|", seen.ToArray()));
                                Leave();
                            });
                    });
            };
            if (scenario != "window")
            {
                new Thread(() =>
                {
                    Thread.Sleep(150000);
                    Console.WriteLine("RESULT " + string.Join("|", seen.ToArray()) + "|timeout");
                    Leave();
                }) { IsBackground = true }.Start();
                bool filled = false;
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
                answer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast().ToList())
                        if (f is ZalreTix1_1.Wizard.WizardForm && f.Visible && !filled)
                        {
                            filled = true;
                            FillWizard(f, 0, new[] { "alice", "Alice", "a", "a" });
                        }
                    AnswerBoxes();
                };
                answer.Start();
            }
            Application.Run(srv);
            Console.WriteLine("RESULT " + string.Join("|", seen.ToArray()) + "|program closed");
            Leave();
        }

        /// <summary>
        /// What SESrv's PeerMonitor_MonitoringStateChanged does once the checks pass, in its order,
        /// through SESrv's own members. The multicast channel is first set to this machine's
        /// loopback interface (the run's network traffic stays on the machine).
        /// </summary>
        static void AfterChecks()
        {
            MRemotingManagement.Channel.NetworkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            WaitFormManager.Visible = true;
            Call("StartNetworking");
            IPeerService ps = (IPeerService)Member("m_ps").GetValue(srv);
            IPeer local = ps.Local;
            if (local != null && !local.IsOnline)
            {
                local.Online();
                if (Data.Groups.Count > 0)
                    ((IVirtualSpaceService)Member("m_vss").GetValue(srv)).AskForSynchronization();
            }
            ((ISearchInitializable)SearchClientFactory.Intance).Initialize(Path.Combine(SESrv.SEFolderPath, "index"));
            Call("RegisterRemoteFactory");
            Call("StartShell");
            SearchClientFactory.Intance.Activate(ps, (IDocumentService)Member("m_ds").GetValue(srv));
            ZalreTix1_1.UI.NotificationLogger.Init(SESrv.SEFolderPath);
            Call("InitTaskbarNotifier");
            Data.State = Data.SEState.Ready;
            Member("lastClick").SetValue(srv, DateTime.Now.Ticks);
            Call("menuShowHideNotif_Click", null, null);
            ((NotifyIcon)Member("SESystrayIcon").GetValue(srv)).Icon = Com.EltaNex.UI.ImageHelper.GetIcon("image.LogoSE");
            Member("isStartUp").SetValue(srv, true);
            if (ps.Local == null || AppConfigManager.IsFirstStart)
                ((ToolStripMenuItem)Member("menuShowConsole").GetValue(srv)).PerformClick();
            else
                WaitFormManager.SuspendVisibility();
            Call("InitAutomaticUpdate");
            Call("ShowHMI");
            WaitFormManager.CloseWaitForm();
        }

        static FieldInfo Member(string name)
        {
            return typeof(SESrv).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        }

        static void Call(string name, params object[] args)
        {
            MethodInfo m = typeof(SESrv).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            m.Invoke(m.IsStatic ? null : srv, args);
        }

        /// <summary>
        /// The wizard's page shown.
        /// </summary>
        static Control Page(Form wizard)
        {
            return FindAll<ZalreTix1_1.Wizard.Steps.StepTabPage>(wizard).First(p => p.Visible);
        }

        static List<TextBox> Fields(Form wizard)
        {
            return FindAll<TextBox>(Page(wizard)).ToList();
        }

        static void Next(Form wizard)
        {
            Control page = Page(wizard);
            FindAll<Button>(page).First(b => b.Visible && (b.Text == "Button.Next" || b.Text == "Button.Finish")).PerformClick();
            Application.DoEvents();
        }

        static void StartCore()
        {
            // the profile's data folder, as the wizard's CreateDatabase records it (its user settings there)
            AppConfigManager.UserDataPath = dir;
            me = CoreStart.Start(dir);
            ZalreTix1_1.UI.NotificationLogger.Init(dir);
            // the notification settings, as SESrv.InitVss loads them (017's class, internal to the library)
            ZalreTix1_1.Configuration.NotificationConfigHelper.Initialize();
            Initializer.LoadState((IInitializable)Activator.CreateInstance(
                typeof(Initializer).Assembly.GetType("ZalreTix.Server.Configuration.IInitializableNotif"), true));
        }

        /// <summary>
        /// The program's licence manager, made as SESrv.LoadLicense makes it (the licence
        /// stand-in refuses every licence).
        /// </summary>
        static AppLicenseLib.ILicenseManager LicenseManager()
        {
            Desaware.MachineLicense20.ClientLicense lic = new Desaware.MachineLicense20.ClientLicense();
            lic.ResourceName = "ZalreTix";
            lic.LicenseFilePath = Data.LicensePath = Path.Combine(dir, "ZalreTix.dlsc");
            return AppLicenseLib.BaseLicenseManager.CreateLicenseManager(true, new CodeEntryCollector(), lic);
        }

        static void Run(string scenario)
        {
            if (scenario == "group")
            {
                // Groups > New group: an empty name, then "Team"
                NewGroup("");
                seen.Add("groups " + Groups().Count);
                // the same view, updated again by the next "New group": the new group's node selected once
                int selected = 0;
                FindAll<ZalreTix1_1.UI.Views.SEGroupPanelView>(window).First().SelectTreeNode += delegate { selected++; };
                NewGroup("Team");
                seen.Add("groups " + string.Join(",", Groups().ConvertAll(g => g.Name).ToArray()));
                seen.Add("selected " + selected);
                // the group-empty notice, not to be asked again, is not shown for the next one
                NewGroup("Team2");
                seen.Add("groups " + Groups().Count);
                return;
            }
            if (scenario == "pathcancel")
            {
                // the data folder's selection with a folder set, "..." and the folder dialog
                // cancelled: the folder stays, and so does its button
                SEPathSelection selection = new SEPathSelection();
                Form box = selection.Embed();
                string folder = Directory.CreateDirectory(Path.Combine(dir, "DATA2")).FullName;
                selection.SEPath = folder;
                box.Show();
                Find<Button>(selection, "modifyBtn").PerformClick();
                seen.Add("path " + (selection.SEPath == folder) + " new " + Find<Button>(selection, "newBtn").Enabled);
                box.Close();
                return;
            }
            if (scenario == "document")
            {
                NewGroup("Team");
                IGroup team = Groups()[0];
                // a folder and a document from disk, as the window's drop and "add" give them
                string folder = Directory.CreateDirectory(Path.Combine(dir, "Specs")).FullName;
                File.WriteAllText(Path.Combine(folder, "inner.txt"), "inner");
                string file = Path.Combine(dir, "notes.txt");
                File.WriteAllText(file, "hello");
                ZalreTix1_1.Explorer.ExplorerManager.FolderUILogic.AddFilesAndFolders(window.Handle, new List<string> { folder, file }, team.RootFolder.Id);
                // the add ends with its confirmation
                Wait(() => seen.Contains("dialog Message.CheckInConfirm"));
                IFolder specs = team.RootFolder.Folders[0];
                IDocument doc = team.RootFolder.Documents[0];
                seen.Add(specs.Name + " " + specs.Documents.Count + " " + doc.Name);
                ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode node = ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode.CreateItem(doc);
                List<UIItemNode> sel = new List<UIItemNode> { node };
                main.LoadView(node.GetRightView(ZalreTix1_1.UI.Views.ViewNames.FILE_UPDATE_VIEW));
                foreach (UIItemView view in FindAll<UIItemView>(window))
                    seen.Add("view " + view.GetType().Name);
                node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_EDIT_MODIFY, sel, window.Handle);
                Wait(() => doc.IsCheckOutByPeer(me.Id));
                seen.Add("out " + doc.IsCheckOutByPeer(me.Id));
                File.AppendAllText(doc.FullPath, " v2");
                node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_EDIT_CHECKIN, sel, window.Handle);
                Wait(() => !doc.IsCheckedOut);
                seen.Add("in " + !doc.IsCheckedOut + " " + doc.ReleaseHistory.Count);
                return;
            }
            if (scenario == "message")
            {
                IPeer bob = PeerServiceSingleton.Get().CreatePeer(Guid.NewGuid(), "bob", "bob@example.org", "peer B", new RSACryptoServiceProvider(1024).ToXmlString(false));
                PeerServiceSingleton.Get().PeerMessageSent += delegate(Exception e, bool local, IInstantMessage im)
                {
                    seen.Add("sent " + im.Content + " " + (im.To == bob.Id));
                };
                // Contacts: bob's "send a message"
                ZalreTix1_1.Explorer.Nodes.ContactNode node = ZalreTix1_1.Explorer.Nodes.ContactNode.CreateItem(bob);
                node.ExecuteVerb(UIMenuItemVerb.Open_Message, new List<UIItemNode> { node }, window.Handle);
                Wait(() => seen.Exists(x => x.StartsWith("sent")));
                return;
            }
            if (scenario == "search")
            {
                // Team with two documents; the window's search box: nothing, part of a name, a word of a content
                NewGroup("Team");
                IGroup team = Groups()[0];
                string notes = Path.Combine(dir, "notes.txt"), budget = Path.Combine(dir, "budget.ods");
                File.WriteAllText(notes, "minutes");
                // a spreadsheet (the contents indexed are OpenDocument spreadsheets')
                using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.Open(budget, System.IO.Compression.ZipArchiveMode.Create))
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("content.xml").Open()))
                    w.Write("<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\">"
                        + "<office:body><office:spreadsheet><text:p>harbour forecast</text:p></office:spreadsheet></office:body></office:document-content>");
                ZalreTix1_1.Explorer.ExplorerManager.FolderUILogic.AddFilesAndFolders(window.Handle, new List<string> { notes, budget }, team.RootFolder.Id);
                Wait(() => seen.Contains("dialog Message.CheckInConfirm"));
                foreach (string text in new[] { "", "budg", "harbour" })
                {
                    string hits = "";
                    // the documents are indexed on the indexing queue's thread
                    for (int i = 0; i < 20 && (hits.Length == 0 || hits.StartsWith("no_result")); i++)
                    {
                        Tool<ToolStripTextBox>("toolTxtSearch").Text = text;
                        Tool<ToolStripButton>("toolBtnFind").PerformClick();
                        Wait(() => false, 10);
                        hits = text.Length == 0 ? "-" : string.Join(",", FindAll<ZalreTix1_1.UI.Views.SESearchView>(window).SelectMany(v => FindAll<TreeView>(v))
                            .SelectMany(t => t.Nodes.Cast<TreeNode>()).Select(n => n.Text.Split('\t')[0]).OrderBy(n => n).ToArray());
                    }
                    seen.Add("found " + text + ": " + hits);
                }
                // the documents and releases indexed are marked so in the database, where the queue takes the unmarked ones again
                Func<object> unmarked = () => Com.EltaNex.Common.Db.Access.DbManager.ExecuteScalar(null,
                    "select (select count(*) from t_document where flags & 8 <> 8) + (select count(*) from t_release where flags & 32 <> 32)");
                Wait(() => Convert.ToInt32(unmarked()) == 0, 100);
                seen.Add("unmarked " + unmarked());
                return;
            }
            if (scenario == "archive")
            {
                // Team with a document, archived from its menu, then deleted, archived first
                IGroup team = TeamWithNotes();
                answers["Message.Confirm"] = "Button.Yes";
                ZalreTix1_1.Explorer.Nodes.Grp.GroupNode node = ZalreTix1_1.Explorer.Nodes.Grp.GroupNode.CreateItem(team);
                node.ExecuteVerb(UIMenuItemVerb.Archive, new List<UIItemNode> { node }, window.Handle);
                Wait(() => seen.Exists(x => x.StartsWith("box Message.ArchivegroupFinished")));
                Zip(1);
                node.ExecuteVerb(UIMenuItemVerb.Delete, new List<UIItemNode> { node }, window.Handle);
                Wait(() => seen.FindAll(x => x.StartsWith("box Message.ArchivegroupFinished")).Count == 2);
                Wait(() => Groups().Count == 0, 50);
                Zip(2);
                seen.Add("groups " + Groups().Count);
                return;
            }
            if (scenario == "archivefail")
            {
                // Team deleted, archived first into a folder nobody may write: the zip fails, the
                // group stays
                IGroup team = TeamWithNotes();
                answers["Message.Confirm"] = "Button.Yes";
                archiveFolder = "/proc";
                ZalreTix1_1.Explorer.Nodes.Grp.GroupNode node = ZalreTix1_1.Explorer.Nodes.Grp.GroupNode.CreateItem(team);
                node.ExecuteVerb(UIMenuItemVerb.Delete, new List<UIItemNode> { node }, window.Handle);
                Wait(() => archives == 1);
                Wait(() => false, 50);
                seen.Add("groups " + Groups().Count);
                return;
            }
            if (scenario == "bin")
            {
                // Team with a document in its content's list, deleted from its menu, then
                // restored from the group's bin: the list, the bin and the progress windows
                IGroup team = TeamWithNotes();
                IDocument doc = team.RootFolder.Documents[0];
                TreeView tree = FindAll<TreeView>(window).First(t => t.Nodes.Count > 0);
                tree.SelectedNode = Descendants(tree.Nodes).First(n => n.Text == "Team");
                Application.DoEvents();
                tree.SelectedNode.Expand();
                tree.SelectedNode = Descendants(tree.Nodes).First(n => n.Text == "Label.Content");
                Wait(() => false, 10);
                tree.SelectedNode.Expand();
                seen.Add("list " + ListNames());
                answers["se_confirm"] = "Button.Yes";
                ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode node = ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode.CreateItem(doc);
                node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_DELETE, new List<UIItemNode> { node }, window.Handle);
                Wait(() => team.RootFolder.DeletedObject.Count > 0, 100);
                Wait(() => false, 20);
                TreeNode bin = Descendants(tree.Nodes).First(n => n.Text == "deleted_node");
                seen.Add("list " + ListNames() + " bin " + string.Join(",", bin.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()) + " " + Progress());
                ZalreTix1_1.Explorer.Nodes.Grp.TrashDocumentNode trash = ZalreTix1_1.Explorer.Nodes.Grp.TrashDocumentNode.LoadTrashItem(doc);
                trash.ExecuteVerb(UIMenuItemVerb.ITEM_VERB_DOCUMENT_UNDELETE, new List<UIItemNode> { trash }, window.Handle);
                Wait(() => team.RootFolder.DeletedObject.Count == 0, 100);
                Wait(() => false, 20);
                seen.Add("list " + ListNames() + " bin " + bin.Nodes.Count + " " + Progress());
                return;
            }
            if (scenario == "binfolder")
            {
                // Team with the folder Plans holding a document, deleted from its menu: the bin
                // shows Plans holding it; restored from its menu there
                NewGroup("Team");
                IGroup team = Groups()[0];
                string plans = Directory.CreateDirectory(Path.Combine(dir, "Plans")).FullName;
                File.WriteAllText(Path.Combine(plans, "notes.txt"), "the harbour project");
                ZalreTix1_1.Explorer.ExplorerManager.FolderUILogic.AddFilesAndFolders(window.Handle, new List<string> { plans }, team.RootFolder.Id);
                Wait(() => seen.Contains("dialog Message.CheckInConfirm"));
                IDocument doc = team.RootFolder.Folders[0].Documents[0];
                TreeView tree = FindAll<TreeView>(window).First(t => t.Nodes.Count > 0);
                tree.SelectedNode = Descendants(tree.Nodes).First(n => n.Text == "Team");
                Application.DoEvents();
                tree.SelectedNode.Expand();
                answers["se_confirm"] = "Button.Yes";
                ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode node = ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode.CreateItem(doc);
                node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_DELETE, new List<UIItemNode> { node }, window.Handle);
                Wait(() => doc.IsDeleted, 100);
                Wait(() => false, 20);
                TreeNode bin = Descendants(tree.Nodes).First(n => n.Text == "deleted_node");
                bin.Expand();
                Wait(() => false, 5);
                seen.Add("bin " + string.Join(",", Descendants(bin.Nodes).Select(n => n.Text).ToArray()) + " " + Progress());
                ZalreTix1_1.Explorer.Nodes.Grp.TrashDocumentNode trash = ZalreTix1_1.Explorer.Nodes.Grp.TrashDocumentNode.LoadTrashItem(doc);
                UIMenuItem menu = new UIMenuItem();
                trash.GetContextMenu(menu, new List<UIItemNode> { trash });
                seen.Add("menu " + string.Join(",", menu.Items.Cast<UIMenuItem>().Where(i => i.Visible).Select(i => i.Text).ToArray()));
                trash.ExecuteVerb(UIMenuItemVerb.ITEM_VERB_DOCUMENT_UNDELETE, new List<UIItemNode> { trash }, window.Handle);
                Wait(() => !doc.IsDeleted, 100);
                Wait(() => false, 20);
                seen.Add("restored " + !doc.IsDeleted + " bin " + bin.Nodes.Count + " " + Progress() + " tree Plans " + Descendants(tree.Nodes)
                    .First(n => n.Text == "Plans" && n.Parent.Text == "Label.Content").Nodes.Count);
                return;
            }
            if (scenario == "validate")
            {
                // Team with a document checked out, changed and checked in: its first release validated
                IDocument doc = NotesCheckedIn();
                ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode node = ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode.CreateItem(doc);
                List<UIItemNode> sel = new List<UIItemNode> { node };
                IRelease first = doc.ReleaseHistory.Cast<IRelease>().OrderBy(r => r.Sequence).First();
                ZalreTix1_1.Explorer.Nodes.Grp.ReleaseNode rel = ZalreTix1_1.Explorer.Nodes.Grp.ReleaseNode.CreateItem(first);
                UIMenuItem menu = new UIMenuItem();
                rel.GetContextMenu(menu, new List<UIItemNode> { rel });
                seen.Add("validate " + menu.Items.Cast<UIMenuItem>().First(i => i.Text == "Menu.ValidRelease").Enabled);
                rel.ExecuteVerb(UIMenuItemVerb.ITEM_VERB_RELEASE_VALIDATE, new List<UIItemNode> { rel }, window.Handle);
                Wait(() => doc.ReleaseHistory.Count == 3);
                seen.Add("releases " + doc.ReleaseHistory.Count + " version " + doc.Version + " " + doc.Release.Comment);
                return;
            }
            if (scenario == "undo")
            {
                // Team with a document checked out, changed and checked in, checked out again and
                // the check-out undone from its menu: the file holds the checked-in content
                IDocument doc = NotesCheckedIn();
                ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode node = ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode.CreateItem(doc);
                List<UIItemNode> sel = new List<UIItemNode> { node };
                answers["doc_checkout_cancel"] = "Button.Yes";
                node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_EDIT_MODIFY, sel, window.Handle);
                Wait(() => doc.IsCheckOutByPeer(me.Id));
                File.WriteAllText(doc.FullPath, "scratch");
                node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_UNDO_CHECKOUT, sel, window.Handle);
                Wait(() => !doc.IsCheckedOut);
                seen.Add("undone " + !doc.IsCheckedOut + " " + File.ReadAllText(doc.FullPath));
                return;
            }
            if (scenario == "usersnode")
            {
                // Team selected in the tree, then its Users node, and the entries of its menu: the
                // group's view, its deletion (not archived first)
                answers["Message.Confirm.Destroy"] = "Button.Yes";
                answers["Message.Confirm.ArchiveGrp"] = "Button.No";
                NewGroup("Team");
                TreeView tree = FindAll<TreeView>(window).First(t => t.Nodes.Count > 0);
                TreeNode teamNode = tree.Nodes.Find(Groups()[0].Id.ToString(), true).FirstOrDefault()
                    ?? Descendants(tree.Nodes).First(n => n.Text == "Team");
                tree.SelectedNode = teamNode;
                Application.DoEvents();
                seen.Add("Team: " + string.Join(",", teamNode.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
                TreeNode users = teamNode.Nodes.Cast<TreeNode>().First(n => n.Text == "Title.Users");
                foreach (string entry in new[] { "Menu.Modif.Group", "Menu.Del.Group" })
                {
                    tree.SelectedNode = users;
                    Application.DoEvents();
                    tree.ContextMenuStrip.Show(tree, 5, 5);
                    ToolStripItem item = tree.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == entry);
                    tree.ContextMenuStrip.Close();
                    item.PerformClick();
                    Wait(() => false, 5);
                    seen.Add(entry + " " + string.Join(",", FindAll<UIItemView>(window).Where(v => v.Visible).Select(v => v.GetType().Name).ToArray()));
                }
                Wait(() => Groups().Count == 0, 50);
                seen.Add("groups " + Groups().Count);
                return;
            }
            if (scenario == "contact")
            {
                // bob, an accepted contact: his menu and icon, and the members offered for a new group
                IPeer bob = PeerServiceSingleton.Get().CreatePeer(Guid.NewGuid(), "bob", "bob@example.org", "peer B", new RSACryptoServiceProvider(1024).ToXmlString(false));
                bob.Characteristics = PeerCharacteristic.Accepted;
                bob.CommitLocally();
                ZalreTix1_1.Explorer.Nodes.ContactNode node = ZalreTix1_1.Explorer.Nodes.ContactNode.CreateItem(bob);
                UIMenuItem menu = new UIMenuItem();
                node.GetContextMenu(menu, new List<UIItemNode> { node });
                seen.Add("menu " + string.Join(",", menu.Items.Cast<UIMenuItem>().Where(i => i.Visible).Select(i => i.Text).ToArray()));
                GetIconArgs icon = new GetIconArgs(), overlay = new GetIconArgs();
                node.GetIcon(icon, overlay);
                seen.Add("icon " + icon.Argument);
                Menu("grp_new");
                UILogic.Panes.GroupPane2 pane = null;
                Wait(() => (pane = FindAll<UILogic.Panes.GroupPane2>(window).FirstOrDefault()) != null && pane.Visible);
                Find<Button>(pane, "propRightBtn").PerformClick();
                seen.Add("members " + string.Join(",", FindAll<Com.EltaNex.Common.UI.UsersListControl>(pane).SelectMany(l => l.Items.Cast<object>())
                    .Select(o => o is IPeer ? ((IPeer)o).Name : o.ToString()).OrderBy(n => n).ToArray()));
                return;
            }
            if (scenario == "notify")
            {
                // SESrv's handlers of the services' events and its notifier (its own, private methods)
                object[] services = { PeerServiceSingleton.Get(), GroupServiceSingleton.Get(), FolderServiceSingleton.Get(), DocumentServiceSingleton.Get() };
                string[] fields = { "m_ps", "m_gs", "m_fs", "m_ds" };
                for (int i = 0; i < fields.Length; i++)
                    typeof(SESrv).GetField(fields[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(srv, services[i]);
                typeof(SESrv).GetMethod("InitSEComponentsEventHandlers", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(srv, null);
                typeof(SESrv).GetMethod("InitTaskbarNotifier", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(srv, null);
                CustomUIControls.TaskbarNotifier notifier = (CustomUIControls.TaskbarNotifier)typeof(SESrv)
                    .GetField("m_taskbar_notifier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(srv);
                Func<int> logged = () => ZalreTix1_1.UI.NotificationLogger.GetLogger().GetNotificationsAt(DateTime.Now, false).Count;
                NewGroup("Team");
                Wait(() => notifier.CurrentNotification != null && logged() == 1);
                seen.Add("shown " + (notifier.Visible ? notifier.CurrentNotification.State : null) + " logged " + logged());
                notifier.EmptyTaskBar();
                // the settings' notification page: "group_created" unchecked and saved
                srv.ShowNotificationConfiguration();
                Form config = Application.OpenForms.Cast().First(f => f is ZalreTix1_1.Configuration.SEConfiguration);
                TabControl tabs = Find<TabControl>(config, null);
                seen.Add("page " + tabs.SelectedTab.Name);
                TreeView tree = Find<TreeView>(tabs.SelectedTab, null);
                tree.Nodes[0].Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).First(n => n.Text == "group_created").Checked = false;
                Find<Button>(tabs.SelectedTab, "AcceptBtn").PerformClick();
                seen.Add("saved " + Initializer.GetIInitializable("Notification").GetValue("notif_groups") + " " + config.IsDisposed);
                NewGroup("Team2");
                Wait(() => logged() == 2);
                seen.Add("shown " + (notifier.CurrentNotification != null) + " logged " + logged());
                return;
            }
            if (scenario == "profile")
            {
                // the profile with a picture: Profile's view, Modify, a new name, Save; the picture stays stored
                me.Picture = new byte[] { 1, 2, 3 };
                me.GetType().GetProperty("HasPicture").SetValue(me, true, null);
                me.CommitChanges();
                main.LoadView(ZalreTix1_1.Explorer.ExplorerManager.ProfileNode.GetRightView(string.Empty));
                UIItemView view = FindAll<UIItemView>(window).First(v => v is ZalreTix1_1.UI.Views.SEUserView);
                Find<Button>(view, "saveBtn").PerformClick();
                Find<TextBox>(view, "userName").Text = "alice2";
                Find<Button>(view, "saveBtn").PerformClick();
                seen.Add("name " + me.Name + " picture " + DbManager.ExistsContent(null, me.Id));
                return;
            }
            if (scenario == "help")
            {
                // Help > Tips, Help > Licence
                Menu("help_tips");
                Form tips = null;
                Wait(() => (tips = Application.OpenForms.Cast().FirstOrDefault(f => f is ZalreTix1_1.UI.TODO.TipsForm && f.Visible)) != null);
                // a subject picked at random, its text shown
                Wait(() => Find<RichTextBox>(tips, null).Text.Length > 0);
                seen.Add("tips " + Find<ListBox>(tips, null).Items.Count + " " + (Find<RichTextBox>(tips, null).Text.Length > 0));
                Menu("help_license");
                Form licence = null;
                Wait(() => (licence = Application.OpenForms.Cast().FirstOrDefault(f => f is ZalreTix1_1.UI.TODO.LicenseFileForm)) != null);
                seen.Add("licence " + Find<RichTextBox>(licence, null).Lines[0]);
                return;
            }
            if (scenario == "settings")
            {
                // the main window, then the tray menu's configuration and notification log
                seen.Add("window " + window.Visible + " " + main.Visible);
                srv.ShowConfiguration();
                srv.ShowNotifLogs();
                foreach (Form f in Application.OpenForms.Cast())
                    if (f.Visible && f != window)
                        seen.Add("open " + f.GetType().Name);
                // the settings' OK closes them
                Form config = Application.OpenForms.Cast().First(f => f is ZalreTix1_1.Configuration.SEConfiguration);
                Find<Button>(config, "OKBtn").PerformClick();
                seen.Add("OK " + config.IsDisposed);
            }
            if (scenario == "notifcancel")
            {
                // the notification page's "disable all": Cancel leaves the setting, OK writes it
                Func<Form> page = () =>
                {
                    srv.ShowNotificationConfiguration();
                    return Application.OpenForms.Cast().First(f => f is ZalreTix1_1.Configuration.SEConfiguration);
                };
                Form config = page();
                Find<CheckBox>(config, "disableAllCB").Checked = true;
                Find<Button>(config, "CancelBtn").PerformClick();
                seen.Add("cancel " + config.IsDisposed + " enabled " + srv.NotificationsEnabled);
                config = page();
                seen.Add("reopened " + Find<CheckBox>(config, "disableAllCB").Checked);
                Find<CheckBox>(config, "disableAllCB").Checked = true;
                Find<Button>(config, "OKBtn").PerformClick();
                seen.Add("OK " + config.IsDisposed + " enabled " + srv.NotificationsEnabled);
                config = page();
                Find<CheckBox>(config, "disableAllCB").Checked = false;
                seen.Add("unchecked boxes " + Find<TreeView>(config, null).CheckBoxes);
                Find<Button>(config, "CancelBtn").PerformClick();
                seen.Add("cancel enabled " + srv.NotificationsEnabled);
            }
        }

        /// <summary>
        /// Groups > New group, the name, "Users" (the members tab), "Save".
        /// </summary>
        static void NewGroup(string text)
        {
            Menu("grp_new");
            UILogic.Panes.GroupPane2 pane = null;
            Wait(() => (pane = FindAll<UILogic.Panes.GroupPane2>(window).FirstOrDefault()) != null && pane.Visible);
            Find<TextBox>(pane, "groupName").Text = text;
            Find<Button>(pane, "propRightBtn").PerformClick();
            Button save = Find<Button>(pane, "usersSaveBtn");
            Wait(() => save.Visible);
            save.PerformClick();
        }

        /// <summary>
        /// New group Team, notes.txt added from disk into it.
        /// </summary>
        static IGroup TeamWithNotes()
        {
            NewGroup("Team");
            IGroup team = Groups()[0];
            string notes = Path.Combine(dir, "notes.txt");
            File.WriteAllText(notes, "the harbour project");
            ZalreTix1_1.Explorer.ExplorerManager.FolderUILogic.AddFilesAndFolders(window.Handle, new List<string> { notes }, team.RootFolder.Id);
            Wait(() => seen.Contains("dialog Message.CheckInConfirm"));
            return team;
        }

        /// <summary>
        /// Team's notes.txt checked out from its menu, changed and checked in (release 2).
        /// </summary>
        static IDocument NotesCheckedIn()
        {
            IDocument doc = TeamWithNotes().RootFolder.Documents[0];
            ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode node = ZalreTix1_1.Explorer.Nodes.Grp.DocumentNode.CreateItem(doc);
            List<UIItemNode> sel = new List<UIItemNode> { node };
            node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_EDIT_MODIFY, sel, window.Handle);
            Wait(() => doc.IsCheckOutByPeer(me.Id));
            File.WriteAllText(doc.FullPath, "the harbour project, v2");
            node.ExecuteVerb(UIMenuItemVerb.MAIN_MENU_EDIT_CHECKIN, sel, window.Handle);
            Wait(() => !doc.IsCheckedOut && doc.ReleaseHistory.Count == 2);
            return doc;
        }

        /// <summary>
        /// The names in the window's list (the right pane).
        /// </summary>
        static string ListNames()
        {
            return string.Join(",", FindAll<ListView>(window).Where(l => l.Visible).SelectMany(l => l.Items.Cast<ListViewItem>())
                .Select(i => i.Text.Substring(i.Text.LastIndexOf(' ') + 1)).ToArray());
        }

        /// <summary>
        /// How many progress windows are open.
        /// </summary>
        static string Progress()
        {
            return "progress " + Application.OpenForms.Cast().Count(f => f is Com.EltaNex.Applications.SEProgressBar.SEProgramBarForm && f.Visible);
        }

        static int archives;
        static string archiveFolder;

        static void Zip(int n)
        {
            using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(dir, "archive" + n + ".zip")))
                seen.Add("zip " + string.Join(",", zip.Entries.Select(e => e.FullName).ToArray()));
        }

        static T Tool<T>(string name) where T : ToolStripItem
        {
            foreach (ToolStrip strip in FindAll<ToolStrip>(window))
                foreach (ToolStripItem item in strip.Items)
                    if (item.Name == name)
                        return (T)item;
            throw new InvalidOperationException("no tool " + name);
        }

        static IEnumerable<TreeNode> Descendants(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode c in Descendants(n.Nodes))
                    yield return c;
            }
        }

        static List<IGroup> Groups()
        {
            List<IGroup> l = new List<IGroup>();
            GroupServiceSingleton.Get().GetKnownGroups(l);
            return l;
        }

        /// <summary>
        /// Clicks the window's menu entry of that name (the menu of menus.xml).
        /// </summary>
        static void Menu(string name)
        {
            foreach (ToolStrip strip in FindAll<ToolStrip>(window))
                foreach (ToolStripItem item in strip.Items)
                {
                    ToolStripMenuItem found = FindItem(item, name);
                    if (found != null)
                    {
                        found.PerformClick();
                        return;
                    }
                }
            throw new InvalidOperationException("no menu " + name);
        }

        static ToolStripMenuItem FindItem(ToolStripItem item, string name)
        {
            ToolStripMenuItem mi = item as ToolStripMenuItem;
            if (mi == null)
                return null;
            if (mi.Tag is MenuData && ((MenuData)mi.Tag).Name == name)
                return mi;
            foreach (ToolStripItem child in mi.DropDownItems)
            {
                ToolStripMenuItem found = FindItem(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        static T Find<T>(Control c, string name) where T : Control
        {
            foreach (T t in FindAll<T>(c))
                if (name == null || t.Name == name)
                    return t;
            throw new InvalidOperationException("no " + typeof(T).Name + " " + name);
        }

        static IEnumerable<T> FindAll<T>(Control c) where T : Control
        {
            foreach (Control child in c.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T t in FindAll<T>(child))
                    yield return t;
            }
        }

        /// <summary>
        /// Lets the window's work (other threads, posted calls) run until the condition holds (30 s at most).
        /// </summary>
        static void Wait(Func<bool> done, int tenths = 300)
        {
            for (int i = 0; i < tenths && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The boxes open over the window: a message box's text is kept and its first button
        /// clicked; a "do not ask again" dialog is confirmed; a message editor gets a text and is
        /// sent.
        /// </summary>
        static void AnswerBoxes()
        {
            foreach (Form f in new List<Form>(Application.OpenForms.Cast()))
            {
                if (f == window || !f.Visible)
                    continue;
                IDynamicFormContainer box = f as IDynamicFormContainer;
                MessageBoxContent content = box == null ? null : box.Content as MessageBoxContent;
                if (content != null)
                {
                    seen.Add("box " + content.Message);
                    string answer = answers.Where(a => content.Message.StartsWith(a.Key)).Select(a => a.Value).FirstOrDefault();
                    (FindAll<Button>(content).FirstOrDefault(b => b.Text == answer) ?? FirstButton(content)).PerformClick();
                }
                else if (f.Text == "Title.Archive")
                {
                    // the archive's file: its name typed in the save box's name field, then Save
                    FindAll<ComboBox>(f).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(archiveFolder ?? dir, "archive" + ++archives + ".zip");
                    FindAll<Button>(f).First(b => b.Text.Replace("&", "") == "Save").PerformClick();
                }
                else if (f.GetType().Namespace == "System.Windows.Forms" && FindAll<TreeView>(f).Any() && f.Modal)
                {
                    // the folder dialog: cancelled
                    seen.Add("folder dialog");
                    f.DialogResult = DialogResult.Cancel;
                }
                else if (f is ZalreTix1_1.UI.Panes.DialogBoxForm)
                {
                    seen.Add("dialog " + ((ZalreTix1_1.UI.Panes.DialogBoxForm)f).Message);
                    // "do not ask again"
                    foreach (CheckBox again in FindAll<CheckBox>(f))
                        again.Checked = true;
                    f.DialogResult = DialogResult.OK;
                }
                else if (f is global::ZalreTix.Client.Windows.OpenWithForm)
                {
                    // no program for the type here: the document stays checked out, unopened
                    seen.Add("open with");
                    f.DialogResult = DialogResult.Cancel;
                }
                else if (f is CustomUIControls.MessageEditor)
                {
                    seen.Add("comment " + ((CustomUIControls.MessageEditor)f).Title);
                    f.DialogResult = DialogResult.OK;
                }
                else
                {
                    foreach (ZalreTix1_1.UI.Panes.MessageEditorPane editor in FindAll<ZalreTix1_1.UI.Panes.MessageEditorPane>(f))
                    {
                        Find<TextBox>(editor, "msgText").Text = "hello bob";
                        seen.Add("editor");
                        Find<Button>(editor, "xpMsgValid").PerformClick();
                    }
                }
            }
        }

        static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form f in forms)
                yield return f;
        }

        static Button FirstButton(Control c)
        {
            foreach (Control child in c.Controls)
            {
                Button b = child as Button ?? FirstButton(child);
                if (b != null)
                    return b;
            }
            return null;
        }
    }
}
