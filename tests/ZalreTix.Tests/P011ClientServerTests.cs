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
        public void ClientModel_FollowsGroupDocumentRenameCheckOutInDeleteAndRestore_ThroughTheObserver()
        {
            // the client as SESrv joins it: its registration publishes the observer and registers it;
            // the server is in its licence state (no StartUpCompleted), so the observers the
            // registration adds once started are added here
            var registration = new Registration(Guid.NewGuid(), "P011", null);
            registration.Start2();
            var proxy = registration.Proxy;
            foreach (IObserver o in new IObserver[] { new PeerObserver(proxy, null), new GroupObserver(proxy, null),
                new DocumentObserver(proxy, null), new FolderObserver(proxy, null), new UpdateObserver() })
                registration.ClientObserver.RegisterObserver(o);
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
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
                XGroup group = proxy.GroupService.CreateGroup("Team", "the team", XGroupType.Normal, new List<Guid> { me.Id }, me.Id, "", false, null, null);
                Expect("group Team");
                // the window's tree as SEUIMain fills it: the groups root lists Team, which expands
                // to its content, members and recycle bin, each with its image
                var tree = new SETreeView { ImageList = SEImageListHelper.ImageList };
                tree.CreateControl();
                TreeNode groupsNode = tree.AddRootNode(new TreeNodeBag(groups));
                groupsNode.Expand();
                TreeNode teamNode = Assert.Single(groupsNode.Nodes.Cast<TreeNode>());
                Assert.Equal(3, teamNode.Nodes.Count);
                Assert.All(teamNode.Nodes.Cast<TreeNode>(), n => Assert.NotEqual("", n.ImageKey));
                ISEItemNode team = Assert.Single(groups.GetTreeChildren(false));
                Assert.Equal("Team", team.Name);
                // the group opened in the window: its content, members and recycle bin
                IList<ISEItemNode> parts = team.GetListChildren(true);
                Assert.Equal(new[] { SEItemNodeType.GroupContent, SEItemNodeType.Members, SEItemNodeType.RecycleBin }, parts.Select(n => n.NodeType).ToArray());
                Assert.Empty(parts[0].GetListChildren(true));
                // selected in the window, the (writable) content loads its view: it is no NoClick node
                Assert.False(parts[0].SupportAttribute(SEItemAttribute.NoClick));
                Assert.Empty(parts[2].GetListChildren(true));

                string file = Path.Combine(profile.Run.Home, "Report.txt");
                File.WriteAllText(file, "first words");
                XDocument added = proxy.FolderService.AddDocument(group.RootFolderId, file, "first", "");
                Expect("document Report.txt");
                PMDocument doc = root.CreatePMDocument(added.Id);

                // a rename to an empty name is refused before the server is asked
                Assert.False(ZalreTixNodeFactory.Create(doc).Rename(""));
                Assert.True(ZalreTixNodeFactory.Create(doc).Rename("Plan.txt"));
                Expect("changed Plan.txt");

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
                Assert.Equal("Plan.txt", Assert.Single(parts[0].GetListChildren(false)).Name);
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                PMZalreTix.Root = null;
                // the observer's fixed URI is free for the next client of this process
                RemotingServices.Disconnect(registration.ClientObserver);
            }
        }

        [Fact]
        public void WindowMenu_OpensTwoViews_ThenGoesBackAndNextThroughItsNavigationEntries()
        {
            using (var host = new SESrv())
            {
                try
                {
                    // the host registered as in the first test (its own registration, the observers added
                    // here), then its window as SESrv builds it: the menu handed to SEUIMain through MenuBuilder
                    var registration = (Registration)typeof(SESrv).GetField("registration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host);
                    registration.Start2();
                    foreach (IObserver o in new IObserver[] { new PeerObserver(registration.Proxy, null), new GroupObserver(registration.Proxy, null),
                        new DocumentObserver(registration.Proxy, null), new FolderObserver(registration.Proxy, null), new UpdateObserver() })
                        registration.ClientObserver.RegisterObserver(o);
                    typeof(SESrv).GetField("proxy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, registration.Proxy);
                    PMZalreTix.Root = new PMZalreTix(registration.ClientObserver, registration.Proxy, PromptFactory.Create(PromptFactoryType.Terminal, null, null));
                    host.ShowMainForm();
                    // hidden (no message loop runs here): Mono's TabControl, painted while ViewManager moves a
                    // tab during its DoEvents, asks for a removed page
                    host.ZalreTixForm.Hide();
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
                    PMZalreTix.Root = null;
                    RemotingServices.Disconnect(host.ClientObserver);
                }
            }
        }
    }
}
