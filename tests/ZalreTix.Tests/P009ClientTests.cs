using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Explorer;
using ZalreTix.Explorer.Views;

namespace ZalreTix.Tests
{
    public class P009ClientTests
    {
        class Node : FixedNode
        {
            public Node(int i) : base("n" + i, string.Empty, new Guid(i, 0, 0, new byte[8]), SEItemNodeType.SimpleText) { }
        }

        static SEViewProperty View(int i)
        {
            return new SEViewProperty(typeof(SEMessageView), new Node(i), "m" + i, "t" + i, null, ViewType.Default);
        }

        [Fact]
        public void ViewHistory_KeepsTwoOpenViews_GoesBackAndForth_AndForgetsRemovedViews()
        {
            PromptFactory prompt = PromptFactory.Create(PromptFactoryType.Terminal, null, null);
            var tabs = new TabControl();
            var header = new HeaderPanel();
            var views = new ViewManager(tabs, new CPHeaderPanel(header));
            SEViewProperty a = View(1), b = View(2), c = View(3);
            views.Load(a, prompt);
            views.Load(b, prompt);
            views.Load(c, prompt);
            Assert.Equal(2, tabs.TabPages.Count);
            Assert.Equal("t3", header.HeaderText);
            Assert.True(views.CanMoveBack);
            Assert.False(views.CanMoveNext);

            views.Load(SEViewProperty.Back, prompt);
            Assert.Equal("t2", header.HeaderText);
            views.Load(SEViewProperty.Back, prompt);
            // a's view was closed for c's: it is opened again
            Assert.Equal("t1", header.HeaderText);
            Assert.Same(a, views.CurrentView.Properties);
            Assert.False(views.CanMoveBack);

            // b is deleted: next goes straight to c
            views.RemoveFromHistory(new[] { b });
            views.Load(SEViewProperty.Next, prompt);
            Assert.Equal("t3", header.HeaderText);
            Assert.Equal(new[] { c, a }, views.PreviousList.ToArray());
            Assert.False(views.CanMoveNext);

            // the back history holds the last ten views
            for (int i = 10; i < 22; i++)
                views.Load(View(i), prompt);
            Assert.Equal(10, views.PreviousList.Count());
            Assert.Equal("t21", header.HeaderText);
            views.Dispose();
        }
    }
}
