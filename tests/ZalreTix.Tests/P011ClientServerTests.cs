using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Com.EltaNex.UI;
using Xunit;
using ZalreTix.Client;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Client.Remoting.Observer;
using ZalreTix.Explorer;
using ZalreTix.Explorer.Views;
using ZalreTix.Menus;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Tests
{
    /// <summary>
    /// The newer client on the server (out/Server/ZalreTix.exe, a profile a client created): the window's
    /// model, PMZalreTix, follows the server's changes through the client's observer.
    /// </summary>
    [Collection("Server program")]
    public class P011ClientServerTests : IClassFixture<CreatedProfile>
    {
        private readonly CreatedProfile profile;
        private readonly BlockingCollection<string> seen = new BlockingCollection<string>();
        private readonly StringWriter console = new StringWriter();

        public P011ClientServerTests(CreatedProfile profile)
        {
            this.profile = profile;
        }

        private void Expect(string what)
        {
            string got;
            var others = new List<string>();
            while (seen.TryTake(out got, 30000))
            {
                if (got == what) return;
                others.Add(got);
            }
            throw new Exception("no " + what + " after " + string.Join(", ", others) + "\n" + console + "\n" + profile.Run.Output);
        }

        [Fact]
        public void ClientModel_FollowsGroupRootFolderDelegationDocumentRenameCheckOutInDeleteAndRestore_ThroughTheObserver()
        {
            // the client as SESrv joins it: its registration publishes the observer and registers it;
            // the server is in its licence state (no StartUpCompleted), so the observers the
            // registration adds once started are added here
            var registration = Started();
            var proxy = registration.Proxy;
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            SEUIMain ui = null;
            PMZalreTix root = PMZalreTix.Root = new PMZalreTix(registration.ClientObserver, proxy, PromptFactory.Create(PromptFactoryType.Terminal, null, null));
            try
            {
                root.PMGroupCreated += (s, e) => seen.Add("group " + e.Group.Name);
                root.DocumentCreated += (s, e) => seen.Add((e.Child is PMTrashDocument ? "binned " : "document ") + e.Child.RealName);
                root.DocumentCheckOut += (s, e) => seen.Add("checked out " + e.Child.RealName);
                root.DocumentCheckIn += (s, e) => seen.Add("checked in " + e.Child.RealName);
                root.PMObjectChanged += (s, e) => { if (e.PmObject is PMDocument) seen.Add("changed " + e.PmObject.RealName); };

                // the window's tree: the groups under their root
                var groups = new ZalreTix.Explorer.Root.WorkingGroupsNode();
                Assert.Empty(groups.GetTreeChildren(true));
                XPeer me = proxy.PeerService.GetLocalPeer();
                XGroup group = proxy.GroupService.CreateGroup("Team", "the team", XGroupType.Moderated, new List<Guid> { me.Id }, me.Id, "", false, null, null);
                Expect("group Team");
                // the window's tree as SEUIMain fills it: the groups root lists Team, which expands
                // to its content, members and recycle bin, each with its image
                ui = new SEUIMain();
                ui.CreateControl();
                var tree = (SETreeView)ui.Controls.Find("seTreeView1", true)[0];
                TreeNode groupsNode = tree.AddRootNode(new TreeNodeBag(groups));
                groupsNode.Expand();
                TreeNode teamNode = Assert.Single(groupsNode.Nodes.Cast<TreeNode>());
                Assert.Equal(3, teamNode.Nodes.Count);
                Assert.All(teamNode.Nodes.Cast<TreeNode>(), n => Assert.NotEqual("", n.ImageKey));
                ISEItemNode team = Assert.Single(groups.GetTreeChildren(false));
                Assert.Equal("Team", team.Name);
                // the group's Menu.Conference: the window's conference view (as SEUIMain loads it) offers the members
                SEViewProperty chat = null;
                root.PMLoadView += (s, e) => chat = ((ISEItemNode)e.PMObject.ItemNode).GetViewProperties(e.ViewName);
                team.PMObject.ExecuteVerb(PMMenuVerb.Conference, new[] { team.PMObject }, null);
                Assert.Equal(typeof(ZalreTix.Explorer.Views.SEConferenceView), chat.ViewType);
                Assert.Equal(me.Id, Assert.Single((IList<XPeer>)chat.ObjectState).Id);
                // the group opened in the window: its content, members and recycle bin
                IList<ISEItemNode> parts = team.GetListChildren(true);
                Assert.Equal(new[] { SEItemNodeType.GroupContent, SEItemNodeType.Members, SEItemNodeType.RecycleBin }, parts.Select(n => n.NodeType).ToArray());
                Assert.Empty(parts[0].GetListChildren(true));
                // selected in the window, the (writable) content loads its view: it is no NoClick node
                Assert.False(parts[0].SupportAttribute(SEItemAttribute.NoClick));
                Assert.Empty(parts[2].GetListChildren(true));
                // a new folder in the group's root shows under the group's content in the window's tree
                proxy.FolderService.AddFolder(group.RootFolderId, "Specs", "specs", null);
                TreeNode contentNode = teamNode.Nodes.Find(parts[0].Key, false)[0];
                for (int i = 0; i < 300 && contentNode.Nodes.Count == 0; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(100); }
                Assert.Equal("Specs", Assert.Single(contentNode.Nodes.Cast<TreeNode>()).Text);
                // the window's access rights view takes the group's delegation changes
                var delegations = new BlockingCollection<EventArgs>();
                root.Observer.Subcribe2Event(ZalreTix.Remote.Server.EventType.XDelegationChanged, (s, e) => delegations.Add(e));
                proxy.GroupService.SetDelegation(me.Id, group.Id, DateTime.UtcNow, DateTime.UtcNow.AddDays(1), "away");
                EventArgs delegation;
                Assert.True(delegations.TryTake(out delegation, 30000));
                Assert.IsType<ZalreTix.Remote.EventArgument.XDelegationChangedArgs>(delegation);

                string file = Path.Combine(profile.Run.Home, "Report.txt");
                File.WriteAllText(file, "first words");
                XDocument added = proxy.FolderService.AddDocument(group.RootFolderId, file, "first", "");
                Expect("document Report.txt");
                PMDocument doc = root.CreatePMDocument(added.Id);

                // a rename to an empty name is refused before the server is asked
                Assert.False(ZalreTixNodeFactory.Create(doc).Rename(""));
                Assert.True(ZalreTixNodeFactory.Create(doc).Rename("Plan.txt"));
                Expect("changed Plan.txt");

                // the document search with FindDocumentResultCmd's data (a text, contents too), as the window's
                // ViewManager loads it: an empty text is refused (OK typed at the terminal), a text is looked for
                // through the server's search service (this server stays in its licence state, its index is not
                // started: nothing is found)
                Console.SetIn(new StringReader("0\n"));
                Console.SetOut(console);
                var find = new ZalreTix.Explorer.Views.SEFindDocument { Prompt = root.PromptFactory };
                find.Properties = new SEViewProperty(find.GetType(), null, new ZalreTixPair<string, bool>("Plan", true), "", null, ViewType.FindFileView);
                find.UpdateView(true);
                Assert.Equal(new[] { "no_result" }, ((ListView)find.Controls.Find("hits", true)[0]).Items.Cast<ListViewItem>().Select(i => i.Text));
                find.Properties = new SEViewProperty(find.GetType(), null, new ZalreTixPair<string, bool>("", true), "", null, ViewType.FindFileView);
                find.UpdateView(true);
                find.Search();
                Assert.Contains("Search.FieldEmpty", console.ToString());

                proxy.DocumentService.CheckOut(doc.Id, Guid.Empty, "edit");
                Expect("checked out Plan.txt");
                // the working copy as an editor saves it (the opener would have put it there)
                string stored = proxy.DocumentService.GetStoragePath(doc.Id);
                Directory.CreateDirectory(Path.GetDirectoryName(stored));
                File.WriteAllText(stored, "first words, more words");
                // the check-in comment is asked through the terminal prompt: typed text, then OK (0)
                Console.SetIn(new StringReader("second words\n0\n"));
                Console.SetOut(console);
                PMDocument.CheckIn(new IPMObject[] { doc }, null);
                Expect("checked in Plan.txt");
                Assert.Equal("second words", proxy.DocumentService.GetRelease(doc.Id).Comment);

                // deleted from the window's menu (confirmed at the terminal: Yes, 0), the document goes
                // to the recycle bin; restored from there, it is back in its folder
                Console.SetIn(new StringReader(string.Concat(Enumerable.Repeat("0\n", 10))));
                // the group's menus act once the group is accepted (its registration reached the model)
                for (int i = 0; i < 100 && !PMGroup.IsAccepted(group.Id); i++)
                    System.Threading.Thread.Sleep(100);
                // the menus of the group, its content and the document, with their images
                foreach (ISEItemNode node in new[] { team, parts[0], ZalreTixNodeFactory.Create(doc) })
                    foreach (PMMenu menu in node.GetContextMenus(new List<ISEItemNode> { node }))
                        if (!string.IsNullOrEmpty(menu.ImageKey))
                            Assert.NotNull(ImageHelper.GetBitmap(menu.ImageKey));
                doc.ExecuteVerb(PMMenuVerb.Delete, new IPMObject[] { doc }, null);
                Expect("binned Plan.txt");
                PMTrashHelper.Undelete(group, new IPMObject[] { root.GetCachedPMTrashDocument(doc.Id) }, null);
                Expect("document Plan.txt");
                Assert.Equal("Plan.txt", Assert.Single(parts[0].GetListChildren(false), n => n.NodeType == SEItemNodeType.Document).Name);
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                if (ui != null) ui.Dispose();
                PMZalreTix.Root = null;
                // the observer's fixed URI is free for the next client of this process
                RemotingServices.Disconnect(registration.ClientObserver);
            }
        }

        /// <summary>
        /// The window's model over the server (no observer published: one client per process publishes
        /// it, the first test's), its boxes answered at the terminal (OK, 0); the groups a test made are
        /// dropped after it, the first test expecting a profile without groups.
        /// </summary>
        private void WithClient(Action<PMZalreTix> body)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var proxy = ZalreTix.Client.Remoting.RemoteServerProxy.Instance;
            var observer = new Registration(Guid.NewGuid(), "P011", null).ClientObserver;
            foreach (IObserver o in new IObserver[] { new PeerObserver(proxy, null), new GroupObserver(proxy, null),
                new DocumentObserver(proxy, null), new FolderObserver(proxy, null), new UpdateObserver() })
                observer.RegisterObserver(o);
            PMZalreTix root = PMZalreTix.Root = new PMZalreTix(observer, proxy, PromptFactory.Create(PromptFactoryType.Terminal, null, null));
            Console.SetIn(new StringReader(string.Concat(Enumerable.Repeat("0\n", 20))));
            Console.SetOut(console);
            try
            {
                body(root);
            }
            finally
            {
                foreach (XGroup g in root.GroupService.GetKnownGroups())
                    root.GroupService.Drop(g.Id);
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                PMZalreTix.Root = null;
            }
        }

        /// <summary>
        /// The client joined as the host does: the registration publishes the observer (at a fixed URI:
        /// the test disconnects it after) and registers it; the server is in its licence state (no
        /// StartUpCompleted), so the observers the registration adds once started are added here.
        /// </summary>
        private static Registration Started()
        {
            var started = new Registration(Guid.NewGuid(), "P011", null);
            started.Start2();
            var proxy = started.Proxy;
            foreach (IObserver o in new IObserver[] { new PeerObserver(proxy, null), new GroupObserver(proxy, null),
                new DocumentObserver(proxy, null), new FolderObserver(proxy, null), new UpdateObserver() })
                started.ClientObserver.RegisterObserver(o);
            return started;
        }

        /// <summary>
        /// The host as its registration leaves it (the registration, the proxy and the model).
        /// </summary>
        private static SESrv StartedHost()
        {
            var registration = Started();
            var proxy = registration.Proxy;
            var host = new SESrv();
            typeof(SESrv).GetField("registration", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, registration);
            typeof(SESrv).GetField("proxy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, proxy);
            PMZalreTix.Root = new PMZalreTix(registration.ClientObserver, proxy, PromptFactory.Create(PromptFactoryType.Terminal, null, null));
            return host;
        }

        /// <summary>The host gone: its observer's fixed URI free for the next client of this process, no SESrv.Instance.</summary>
        private static void Release(SESrv host)
        {
            host.Dispose();
            PMZalreTix.Root = null;
            RemotingServices.Disconnect(host.ClientObserver);
            typeof(SESrv).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void SettingsWindow_NotificationPageSavesAnUncheckedNotificationOnTheServer()
        {
            SESrv host = StartedHost();
            try
            {
                // the window as the menus open it, on its notification page: group_created unchecked, saved
                new ZalreTix.Commands.Static.ShowConfigNotifCmd().Execute(null);
                Form window = Application.OpenForms.OfType<ZalreTix.Forms.SEConfiguration>().Single();
                // the window's pages: the network, the proxy, the notifications, the extensions (mcm), the search client's
                var pages = window.Controls.Find("tabSettingUI", true).Single().Controls.Cast<TabPage>().Select(t => t.Name).ToArray();
                Assert.Equal(new[] { "ConfigNetworkPlugin", "ConfigProxyPlugin", "ConfigNotificationPlugin", "ConfigExtensionPlugin", "ConfigIndexPlugin" }, pages);
                var tree = (TreeView)window.Controls.Find("treeNotifications", true).Single();
                TreeNode created = tree.Nodes[0].Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).Single(n => n.Text == "group_created");
                Assert.True(created.Checked);
                created.Checked = false;
                // Save (Exit.Save, another name of OK) saves and closes the window
                ((Button)tree.Parent.Controls.Find("AcceptBtn", true).Single()).PerformClick();
                Assert.Equal("1022", host.Initializer.GetIInitializable("Notification").GetValue("notif_groups"));
                Assert.True(window.IsDisposed);
            }
            finally
            {
                Release(host);
            }
        }

        /// <summary>The view a node's entry loads (GetViewProperties), shown in a window with its data.</summary>
        private static SEItemView Load(SEViewProperty properties)
        {
            var view = (SEItemView)Activator.CreateInstance(properties.ViewType);
            view.Properties = properties;
            new Form { Controls = { view } }.Show();
            view.UpdateView(true);
            return view;
        }

        private static T Field<T>(object view, string name)
        {
            return (T)view.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
        }

        /// <summary>A click on the view's enabled button of that text (the view is not on screen).</summary>
        private static void Click(Control view, string text)
        {
            Button button = All(view).OfType<Button>().First(b => b.Text == text && b.Enabled);
            typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
        }

        private static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
        }

        [Fact]
        public void GroupPanelView_CreatesAGroupAfterRefusingAnEmptyName_AndModifiesItsDescription()
        {
            WithClient(root =>
            {
                // the view CreateWorkGroupCmd loads (no object: a new group's panel), the local peer checked
                var view = Load(new SEViewProperty(typeof(SEGroupPanelView), null, null, "Title.CreateGroup", null, ViewType.ZalreTixWorkGroupView));
                int known = root.GroupService.GetKnownGroups().Count;
                Click(view, "Button.Save");
                Assert.Contains("Message.group_name_invalid", console.ToString());
                Assert.Equal(known, root.GroupService.GetKnownGroups().Count);
                Field<TextBox>(view, "groupName").Text = "Crew";
                Click(view, "Button.Save");
                XGroup crew = Assert.Single(root.GroupService.GetKnownGroups(), g => g.Name == "Crew");
                Assert.Equal(root.PeerService.GetLocalPeer().Id, Assert.Single(root.GroupService.GetPeers(crew.Id)).Id);

                // Menu.Modif.Group on the group (GroupPanel): its panel saves the new description
                view = Load(ZalreTixNodeFactory.Create(new PMGroup(crew)).GetViewProperties(ViewType.GroupPanel));
                Assert.Equal("Crew", Field<TextBox>(view, "groupName").Text);
                Field<TextBox>(view, "groupDescr").Text = "the crew of the boat";
                Click(view, "Button.Save");
                Assert.Equal("the crew of the boat", Assert.Single(root.GroupService.GetKnownGroups(), g => g.Id == crew.Id).Description);
            });
        }

        [Fact]
        public void DelegationView_GivesADelegationForAPeriodWithAComment_AndRemovesIt()
        {
            WithClient(root =>
            {
                Guid me = root.PeerService.GetLocalPeer().Id;
                XGroup board = root.GroupService.CreateGroup("Board", "", XGroupType.Moderated, new List<Guid> { me }, me, "", false, null, null);
                var view = Load(ZalreTixNodeFactory.Create(new PMGroup(board)).GetViewProperties(ViewType.Delegation));
                Field<TextBox>(view, "comment").Text = "holiday cover";
                Click(view, "Button.Delegate");
                XDelegation given = Assert.Single(root.GroupService.FindDelegations(board.Id));
                Assert.Equal("holiday cover", given.Comment);
                Assert.Equal(me, given.PeerId);
                Assert.True(given.End > given.Begin);
                ListView list = Field<ListView>(view, "delegations");
                Assert.Equal("holiday cover", Assert.Single(list.Items.Cast<ListViewItem>()).SubItems[3].Text);
                list.Items[0].Selected = true;
                Click(view, "Button.Delete");
                Assert.Empty(root.GroupService.FindDelegations(board.Id));
                Assert.Empty(list.Items);
            });
        }

        [Fact]
        public void DocumentViews_ShowItsPropertiesAndItsReleasesAfterACheckIn()
        {
            WithClient(root =>
            {
                Guid me = root.PeerService.GetLocalPeer().Id;
                XGroup papers = root.GroupService.CreateGroup("Papers", "", XGroupType.Normal, new List<Guid> { me }, me, "", false, null, null);
                string file = Path.Combine(profile.Run.Home, "Notes.txt");
                File.WriteAllText(file, "first words");
                XDocument added = root.FolderService.AddDocument(papers.RootFolderId, file, "my notes", "");
                root.DocumentService.CheckOut(added.Id, Guid.Empty, "edit");
                File.WriteAllText(root.DocumentService.GetStoragePath(added.Id), "first words, more words");
                root.DocumentService.CheckIn(added.Id, root.DocumentService.GetStoragePath(added.Id), "more words", true);
                ISEItemNode node = ZalreTixNodeFactory.Create(root.CreatePMDocument(added.Id));

                // Menu.Modif.File (FileProperty): the document's panel
                var properties = Load(node.GetViewProperties(ViewType.FileProperty));
                var texts = All(properties).OfType<Label>().Select(l => l.Text).ToList();
                Assert.Contains("my notes", texts);
                Assert.Equal("2", texts[texts.IndexOf("Label.NbVersion") + 1]);

                // Menu.FileHistory: the list of the document's releases
                SEViewProperty history = node.GetViewProperties(ViewType.FileHistory);
                Assert.Equal(typeof(SENavigationView), history.ViewType);
                Assert.Equal(2, history.ItemNode.GetListChildren(true).Count(n => n.NodeType == SEItemNodeType.Release));
            });
        }

        [Fact]
        public void UndoCheckOut_AfterAForcedSynchronisation_PutsTheFileBackToItsText_AlsoOnceTheReferenceIsRebuilt()
        {
            WithClient(root =>
            {
                Guid me = root.PeerService.GetLocalPeer().Id;
                XGroup team = root.GroupService.CreateGroup("Synced", "", XGroupType.Normal, new List<Guid> { me }, me, "", false, null, null);
                string file = Path.Combine(profile.Run.Home, "c.txt");
                File.WriteAllText(file, "first words");
                var before = Directory.GetFiles(profile.Run.DataPath, "*.ct", SearchOption.AllDirectories);
                XDocument added = root.FolderService.AddDocument(team.RootFolderId, file, "", "");
                var ids = new List<Guid> { added.Id };
                Func<string> editedAndUndone = () =>
                {
                    root.DocumentService.CheckOut(added.Id, Guid.Empty, "edit");
                    File.WriteAllText(root.DocumentService.GetStoragePath(added.Id), "an edit");
                    root.DocumentService.UndoCheckOut(added.Id);
                    return File.ReadAllText(root.DocumentService.GetStoragePath(added.Id));
                };
                // Menu.ForceSynchro.File, Menu.ChkOut, an edit, Menu.UndoChkOut: the check keeps the first release's
                // backward delta (moved aside when the document was added)
                root.DocumentService.AskForSynchronizationFor(ids);
                Assert.Equal("first words", editedAndUndone());

                // the reference's content lost (the file beside the first release's own): the check rebuilds
                // it from the first release, and the next forced synchronisation keeps it
                foreach (string ct in Directory.GetFiles(profile.Run.DataPath, "*.ct", SearchOption.AllDirectories).Except(before))
                    if (Path.GetFileNameWithoutExtension(ct) != added.Id.ToString())
                        File.Delete(ct);
                root.DocumentService.AskForSynchronizationFor(ids);
                root.DocumentService.AskForSynchronizationFor(ids);
                Assert.Equal("first words", editedAndUndone());
            });
        }

        /// <summary>
        /// The server's call on a client's observer (its event's arguments, by value) through the client's
        /// channel, and a call passing an object by reference, which that channel refuses.
        /// </summary>
        private static string CallsThroughTheChannel(string url, MarshalByRefObject byReference)
        {
            var observer = (ZalreTix.Remote.Server.RemoteClientObserver)Activator.GetObject(typeof(ZalreTix.Remote.Server.RemoteClientObserver), url);
            observer.PingClient((int)ZalreTix.Remote.Server.EventType.ServerStarted,
                new UserActionRequiredArgs(Guid.Empty, ZalreTix.Remote.Server.EventType.ServerStarted));
            try
            {
                observer.PingClient(0, byReference);
                return "taken";
            }
            catch (System.Security.SecurityException)
            {
                return "refused";
            }
        }

        [Fact]
        public void ClientChannels_TakeTheServersCallsOnTheObserver_RefuseAnObjectByReference()
        {
            // the host's registration (its own channel: a fresh domain has none yet) ...
            Assert.Equal("refused", FreshDomain.Run(() =>
            {
                var registration = new Registration(Guid.NewGuid(), "P011", null);
                registration.Start2();
                FreshDomain.Result(CallsThroughTheChannel("ipc://SE_" + registration.ClientObserver.Id + "/ClientObserver", registration.ClientObserver));
                registration.Proxy.UnRegister(registration.ClientObserver.Id);
            }));
            // ... and the client port of the end point factory, this process's, where the server calls its observer
            var channel = (System.Runtime.Remoting.Channels.IChannelReceiver)System.Runtime.Remoting.Channels.ChannelServices.GetChannel("ipc");
            Assert.Equal("refused", CallsThroughTheChannel(channel.GetUrlsForUri(RemotingServices.GetObjectUri(profile.Events))[0], profile.Events));
        }

        [Fact]
        public void MonitoringPane_FollowsTheServersPeerAndNetworkEvents()
        {
            SESrv host = StartedHost();
            try
            {
                // the pane subscribes to the peers' states and the network's changes the server tells
                var pane = new ZalreTix.Panes.MonitoringPane();
                pane.LoadPane();
                pane.UnLoadPane();
            }
            finally
            {
                Release(host);
            }
        }

        [Fact]
        public void WindowMenu_OpensTwoViews_ThenGoesBackAndNextThroughItsNavigationEntries()
        {
            SESrv host = StartedHost();
            try
            {
                // the window as SESrv builds it: the menu handed to SEUIMain through MenuBuilder
                host.ShowMainForm();
                SEUIMain main = host.ZalreTixForm.Controls.OfType<SEUIMain>().Single();
                MenuBuilder menu = main.NavigationMenu;
                ToolStripItem back = menu.GetMenu("nav_back"), next = menu.GetMenu("nav_next");
                ((ToolStripMenuItem)menu.GetMenu("grp")).DropDownItems["grp_find"].PerformClick();
                ((ToolStripMenuItem)menu.GetMenu("contact")).DropDownItems["contact_find"].PerformClick();
                Assert.Equal("Menu.Find.User", main.ViewManager.CurrentView.Properties.Title);
                Assert.True(back.Enabled);
                Assert.False(next.Enabled);

                back.PerformClick();
                Assert.Equal("Menu.Find.Group", main.ViewManager.CurrentView.Properties.Title);
                Assert.True(next.Enabled);
                next.PerformClick();
                Assert.Equal("Menu.Find.User", main.ViewManager.CurrentView.Properties.Title);
                Assert.False(next.Enabled);
            }
            finally
            {
                if (host.ZalreTixForm != null)
                    host.ZalreTixForm.Dispose();
                Release(host);
            }
        }

        [Fact]
        public void WindowMenu_CheckedOutList_ListsTheCheckedOutDocumentOfAllGroups_AndAnotherViewOpensAfterIt()
        {
            SESrv host = StartedHost();
            XGroup group = null;
            try
            {
                PMZalreTix root = PMZalreTix.Root;
                Guid me = root.PeerService.GetLocalPeer().Id;
                group = root.GroupService.CreateGroup("Desk", "", XGroupType.Normal, new List<Guid> { me }, me, "", false, null, null);
                string file = Path.Combine(profile.Run.Home, "Desk.txt");
                File.WriteAllText(file, "desk");
                root.DocumentService.CheckOut(root.FolderService.AddDocument(group.RootFolderId, file, "", "").Id, Guid.Empty, "edit");
                for (int i = 0; i < 100 && !PMGroup.IsAccepted(group.Id); i++)
                    System.Threading.Thread.Sleep(100);
                host.ShowMainForm();
                host.ZalreTixForm.Hide();
                SEUIMain main = host.ZalreTixForm.Controls.OfType<SEUIMain>().Single();
                var grp = (ToolStripMenuItem)main.NavigationMenu.GetMenu("grp");
                // the group's view as the tree loads it, then another: the group's view is closed, kept in the history
                ISEItemNode desk = ZalreTixNodeFactory.Create(new PMGroup(group));
                main.LoadView(desk.GetViewProperties(ViewType.Default));
                grp.DropDownItems["grp_find"].PerformClick();
                grp.DropDownItems["grp_chk_out_file"].PerformClick();
                ListView list = Field<SEListView>(main.ViewManager.CurrentView, "seListView1").ListView;
                Assert.Equal("Desk.txt", Assert.Single(list.Items.Cast<ListViewItem>()).Text);
                // the group's view again: the open views are compared with it by their nodes' Id
                main.LoadView(desk.GetViewProperties(ViewType.Default));
                Assert.Equal("Desk", main.ViewManager.CurrentView.Properties.Title);
            }
            finally
            {
                if (host.ZalreTixForm != null)
                    host.ZalreTixForm.Dispose();
                if (group != null)
                    PMZalreTix.Root.GroupService.Drop(group.Id);
                Release(host);
            }
        }

        [Fact]
        public void FolderView_ListsTheDocumentAndTheFolderAddedToIt_ThroughTheObserver()
        {
            SESrv host = StartedHost();
            var proxy = ZalreTix.Client.Remoting.RemoteServerProxy.Instance;
            Guid me = proxy.PeerService.GetLocalPeer().Id;
            XGroup shelf = proxy.GroupService.CreateGroup("Shelf", "", XGroupType.Normal, new List<Guid> { me }, me, "", false, null, null);
            try
            {
                // the window on a group's folder (Plans selected), then Menu.Add.File's addition and Menu.New.Dir's
                host.ShowMainForm();
                host.ZalreTixForm.Hide();
                SEUIMain main = host.ZalreTixForm.Controls.OfType<SEUIMain>().Single();
                XFolder plans = proxy.FolderService.AddFolder(shelf.RootFolderId, "Plans", "", "");
                main.ViewManager.Load(ZalreTixNodeFactory.Create(PMZalreTix.Root.CreatePMFolder(plans.Id, false)).GetViewProperties(ViewType.Default), PMZalreTix.Root.PromptFactory);
                string file = Path.Combine(profile.Run.Home, "Listed.txt");
                File.WriteAllText(file, "listed");
                proxy.FolderService.AddDocument(plans.Id, file, "", "");
                proxy.FolderService.AddFolder(plans.Id, "Drafts", "", "");
                var list = (ListView)main.ViewManager.CurrentView.Controls.Find("listView1", true).Single();
                for (int i = 0; i < 300 && list.Items.Count < 2; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(100); }
                Assert.Equal(new[] { "Drafts", "Listed.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
            }
            finally
            {
                if (host.ZalreTixForm != null)
                    host.ZalreTixForm.Dispose();
                Release(host);
                proxy.GroupService.Drop(shelf.Id);
            }
        }

        [Fact]
        public void Host_OnceStarted_LogsTheServersNotification_AndItsNotificationLogListsIt()
        {
            using (var host = new SESrv())
            {
                XGroup group = null;
                try
                {
                    // the start the server sends once its checks pass (StartUpCompleted; this server stays in its
                    // licence state): the registration adds its observers, the host their notifier. The host's
                    // Registered (the client's settings, which this process has not) is done here: its model, the
                    // notification log's folder, its window
                    var registration = (Registration)typeof(SESrv).GetField("registration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host);
                    typeof(Registration).GetField("Registered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(registration, null);
                    // nor the host's answer to the licence request (its box would stay open on a remoting thread)
                    typeof(Registration).GetField("LicenseRequired", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(registration, null);
                    registration.Start2();
                    typeof(Registration).GetMethod("RegisterEventsBeforeStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(registration, new object[] { false });
                    typeof(SESrv).GetField("proxy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, registration.Proxy);
                    PMZalreTix.Root = new PMZalreTix(registration.ClientObserver, registration.Proxy, PromptFactory.Create(PromptFactoryType.Terminal, null, null));
                    ZalreTix1_1.UI.NotificationLogger.Init(profile.Run.Home);
                    var log = ZalreTix1_1.UI.NotificationLogger.GetLogger();
                    // the tray's notifications hidden (no tray here): still logged
                    host.NotificationsEnabled = false;
                    XPeer me = registration.Proxy.PeerService.GetLocalPeer();
                    group = registration.Proxy.GroupService.CreateGroup("Logged", "", XGroupType.Normal, new List<Guid> { me.Id }, me.Id, "", false, null, null);
                    string file = Path.Combine(profile.Run.Home, "Logged.txt");
                    File.WriteAllText(file, "logged");
                    registration.Proxy.FolderService.AddDocument(group.RootFolderId, file, "", "");
                    // the document observer's doc_created, logged by the host; the window's tools_log_notif lists it
                    for (int i = 0; i < 300 && !log.GetNotificationsAt(DateTime.Now, false).Any(n => n.Text.Contains("Logged.txt")); i++)
                        System.Threading.Thread.Sleep(100);
                    host.ShowMainForm();
                    host.ZalreTixForm.Hide();
                    MenuBuilder menu = host.ZalreTixForm.Controls.OfType<SEUIMain>().Single().NavigationMenu;
                    ((ToolStripMenuItem)menu.GetMenu("tools")).DropDownItems["tools_log_notif"].PerformClick();
                    var window = Application.OpenForms.OfType<Com.EltaNex.Logger.NotificationLoggerForm>().Single();
                    var list = (CheckedListBox)window.Controls.Find("notifList", true).Single();
                    Assert.Contains(list.Items.Cast<Com.DrareNor.Logger.Notification>(), n => n.Text.Contains("Logged.txt"));
                    window.Close();
                }
                finally
                {
                    if (host.ZalreTixForm != null)
                        host.ZalreTixForm.Dispose();
                    Release(host);
                    // the window and the observer gone: the group dropped
                    if (group != null)
                        ZalreTix.Client.Remoting.RemoteServerProxy.Instance.GroupService.Drop(group.Id);
                }
            }
        }
    }
}
