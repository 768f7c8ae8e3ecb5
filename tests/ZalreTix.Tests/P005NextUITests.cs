using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.UI.NextUI.Adapters;
using Com.EltaNex.Common.VirtualSpaceService;
using Xunit;
using NodeType = Com.EltaNex.UI.NodeType;

namespace ZalreTix.Tests
{
    public class P005NextUITests
    {
        /// <summary>
        /// A bare object for the nodes below. Each instance gets its own Guid.
        /// </summary>
        class Obj : ISEObject
        {
            readonly Guid id = Guid.NewGuid();
            public Guid Id { get { return id; } }
            public bool IsEarly { get { return false; } }
            public bool IsDeleted { get { return false; } }
            public string Name { get; set; }
        }

        /// <summary>
        /// A file node that records the verbs run on it instead of acting on them.
        /// </summary>
        public class Item : UIItemNode
        {
            public readonly List<UIMenuItemVerb> Executed = new List<UIMenuItemVerb>();
            public Item(ISEObject obj) : base(obj) { }
            public override NodeType NodeType { get { return NodeType.File; } }
            public override string Name { get { return Object.Name; } }
            public override object GetColumnValue(UIColumn column) { return Name; }
            public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
            {
                menu.Add("Menu.Del.File", UIMenuItemVerb.ITEM_VERB_DELETE);
                // Hidden, so the menu shown must leave it out. The single-item assertion below
                // checks this.
                menu.Add("Menu.Hidden", UIMenuItemVerb.Print).Visible = false;
            }
            public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd) { Executed.Add(verb); }
        }

        /// <summary>
        /// Left-panel children (the tree) come from Folders. Every other kind comes from Files (the
        /// list).
        /// </summary>
        public class Folder : UIItemFolder
        {
            public readonly List<UIItemNode> Folders = new List<UIItemNode>(), Files = new List<UIItemNode>();
            public Folder(ISEObject obj) : base(obj) { }
            public override NodeType NodeType { get { return NodeType.Folder; } }
            public override string Name { get { return Object.Name; } }
            public override object GetColumnValue(UIColumn column) { return Name; }
            public override bool IsValidChild(UIItemNode node) { return true; }
            public override bool SupportAttribute(UIItemAttribute attribute)
            {
                return attribute == UIItemAttribute.Browsable || base.SupportAttribute(attribute);
            }
            protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
            {
                return childrenType == UIChildrenType.LeftPanelItem ? Folders : Files;
            }
        }

        static Folder NewFolder(string name)
        {
            // Made through the cache, so a later lookup by type, node type and object returns this
            // very node.
            return (Folder)ItemNodeCache.CreateLoadItemNode(typeof(Folder), NodeType.Folder, new Obj { Name = name });
        }

        [Fact]
        public void Explorer_TreeShowsFolders_SelectionAsksItsView_ListShowsFilesWithTheirContextMenu()
        {
            Folder root = NewFolder("root"), sub = NewFolder("sub");
            root.Folders.Add(sub);
            Obj docObj = new Obj { Name = "a.txt" };
            Item doc = (Item)ItemNodeCache.CreateLoadItemNode(typeof(Item), NodeType.Document, docObj);
            root.Files.Add(doc);
            // one node per object and node type
            Assert.Same(doc, ItemNodeCache.LoadItemNode(typeof(Item), NodeType.NODE_TYPE_DOCUMENT, docObj));
            // The same object under another node type has no node.
            Assert.Null(ItemNodeCache.LoadItemNode(typeof(Item), NodeType.Release, docObj));

            using (Form form = new Form())
            using (UITreeView tree = new UITreeView())
            {
                tree.AddToControl(form);
                form.Show();
                TreeViewNodeBag rootBag = new TreeViewNodeBag(root);
                tree.AddRootNode(rootBag);
                List<LoadViewEventArgs> views = new List<LoadViewEventArgs>();
                tree.LoadView += (s, e) => views.Add(e);
                // Init raises LoadView for the root first: views[0].
                tree.Init(rootBag);
                // The tree takes the Folders list only, so the file stays out.
                Assert.Equal("sub", rootBag.TreeNode.Nodes[0].Text);
                Assert.Same(root, views[0].ItemNode);
                // Selecting a tree node raises LoadView once more, for that node.
                tree.SelectNode(sub.TreeNodeBag.TreeNode);
                Assert.Same(sub, views[1].ItemNode);
                // There is one bag per node key in the tree.
                Assert.Single(tree.FindBags(sub.Key));

                UIListView list = new UIListView();
                form.Controls.Add(list);
                // The list takes the Files list only, so the sub folder stays out.
                list.Init(root, false);
                Assert.Equal(new[] { "a.txt" }, Texts(list));
                // The context menu is built for the selected items.
                list.ListView.Items[0].Selected = true;
                ContextMenuStrip menu = new ContextMenuStrip();
                using (new RightViewCtxMenuManager(menu, new UIListViewCtxMenu(list), root))
                {
                    menu.Show(form, 0, 0);
                    Assert.Single(menu.Items);
                    // Clicking runs the verb through the node's ExecuteVerb.
                    menu.Items[0].PerformClick();
                    menu.Close();
                }
                // The verb added as ITEM_VERB_DELETE is the one recorded, and only once.
                Assert.Equal(UIMenuItemVerb.DeleteDirectoryFile, Assert.Single(doc.Executed));
            }
        }

        static List<string> Texts(UIListView list)
        {
            List<string> texts = new List<string>();
            foreach (ListViewItem item in list.ListView.Items) texts.Add(item.Text);
            return texts;
        }

        [Fact]
        public void ColumnNames_EveryNameCallersUse_HasTheHeadingOfItsColumn()
        {
            // the headings are indexed by the value: a name past the list would throw
            foreach (UIColumnType type in Enum.GetValues(typeof(UIColumnType)))
                Assert.NotEmpty(UIColumn.GetRegisterColumn(type).Name);
            // Both names must give the same heading.
            Assert.Equal(UIColumn.GetRegisterColumn(UIColumnType.Column_Name).Name, UIColumn.GetRegisterColumn(UIColumnType.COLTYPE_NAME).Name);
        }
    }
}
