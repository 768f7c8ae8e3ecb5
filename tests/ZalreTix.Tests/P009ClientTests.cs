using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Explorer;
using ZalreTix.Explorer.Views;
using ZalreTix.Forms.Configuration;
using ZalreTix.Wizard;
using ZalreTix.Wizard.Steps;
using ZalreTix.Client.Remoting;

namespace ZalreTix.Tests
{
    public class P009ClientTests
    {
        class Node : FixedNode
        {
            /// <summary>
            /// The id carries i, so each node is distinct.
            /// </summary>
            public Node(int i) : base("n" + i, string.Empty, new Guid(i, 0, 0, new byte[8]), SEItemNodeType.SimpleText) { }
        }

        static SEViewProperty View(int i)
        {
            return new SEViewProperty(typeof(SEMessageView), new Node(i), "m" + i, "t" + i, null, ViewType.Default);
        }

        [Fact]
        public void ViewHistory_KeepsTwoOpenViews_GoesBackAndForth_AndForgetsRemovedViews()
        {
            // Prompts go to the console.
            PromptFactory prompt = PromptFactory.Create(PromptFactoryType.Terminal, null, null);
            var tabs = new TabControl();
            var header = new HeaderPanel();
            var views = new ViewManager(tabs, new CPHeaderPanel(header));
            SEViewProperty a = View(1), b = View(2), c = View(3);
            views.Load(a, prompt);
            views.Load(b, prompt);
            views.Load(c, prompt);
            // Three views loaded, two tabs kept open.
            Assert.Equal(2, tabs.TabPages.Count);
            Assert.Equal("t3", header.HeaderText);
            Assert.True(views.CanMoveBack);
            Assert.False(views.CanMoveNext);

            views.Load(SEViewProperty.Back, prompt);
            Assert.Equal("t2", header.HeaderText);
            views.Load(SEViewProperty.Back, prompt);
            // a's view was closed for c's: it is opened again
            Assert.Equal("t1", header.HeaderText);
            // The view shown holds a's own properties object.
            Assert.Same(a, views.CurrentView.Properties);
            Assert.False(views.CanMoveBack);

            // b is deleted: next goes straight to c
            views.RemoveFromHistory(new[] { b });
            // b was between a and c.
            views.Load(SEViewProperty.Next, prompt);
            Assert.Equal("t3", header.HeaderText);
            Assert.Equal(new[] { c, a }, views.PreviousList.ToArray());
            Assert.False(views.CanMoveNext);

            // the back history holds the last ten views
            for (int i = 10; i < 22; i++)
                views.Load(View(i), prompt);
            // Twelve loads (t10 to t21), two more than the history keeps.
            Assert.Equal(10, views.PreviousList.Count());
            Assert.Equal("t21", header.HeaderText);
            views.Dispose();
        }

        [Fact]
        public void AboutView_ShowsTheShippedAboutTextWithTheVersion()
        {
            // the text as the view fills it (the licence fields need the server)
            var view = new SEAboutView();
            // The method is private and found by name, so renaming it breaks this test.
            typeof(SEAboutView).GetMethod("FillAboutTextBox", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, null);
            // The assembly version followed by " [".
            Assert.Contains(typeof(SEAboutView).Assembly.GetName().Version + " [", view.Controls.Find("txtAbout", true).Single().Text);
        }

        [Fact]
        public void SettingsWindow_ShowsTheSelectedTabsOwnPage()
        {
            // pages registered as the open window does: the last one is selected, and its page is the one shown
            var settings = new SettingUI();
            using (var window = new Form { Controls = { settings } })
            {
                window.Show();
                settings.RegisterPlugins(new ConfigExtensionPlugin());
                settings.RegisterPlugins(new ConfigProxyPlugin());
                var tabs = (TabControl)settings.Controls.Find("tabSettingUI", true).Single();
                Assert.Equal(0, tabs.SelectedIndex);
                // Only the selected tab's page is visible.
                Assert.Equal(new[] { true, false }, tabs.TabPages.Cast<TabPage>().Select(p => p.Visible));
            }
        }
    
        [Fact]
        public void ProfileWizard_GoesTheChosenWay_AndKeepsAPageWhoseRequiredFieldIsEmpty()
        {
            // Console is process-wide, so both streams are put back in finally.
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            // each refusal is shown by the terminal prompt, answered OK
            Console.SetIn(new StringReader("0\n0\n0\n"));
            // The terminal prompt's text is swallowed.
            Console.SetOut(new StringWriter());
            try
            {
            using (var wizard = new WizardForm(RemoteServerProxy.Instance, PromptFactory.Create(PromptFactoryType.Terminal, null, null)))
            {
                wizard.Show();
                var tabs = (TabControl)wizard.Controls.Find("multiPageTabControl1", true)[0];
                // The current step page is the first control of the selected tab.
                Func<WizardStepPage> page = () => (WizardStepPage)tabs.SelectedTab.Controls[0];
                Action<string, string> type = (name, text) => page().Controls.Find(name, true)[0].Text = text;
                Assert.Equal("first", page().StepName);

                ((RadioButton)page().Controls.Find("restoreRB", true)[0]).Checked = true;
                // The restore option leads to the "restore" step, and going back returns to
                // "first".
                page().DoAction(WizardActions.GoNext);
                Assert.Equal("restore", page().StepName);
                page().DoAction(WizardActions.GoBack);
                ((RadioButton)page().Controls.Find("createRB", true)[0]).Checked = true;
                page().DoAction(WizardActions.GoNext);
                Assert.Equal("directory", page().StepName);

                // A folder of one space is refused, so the page stays.
                type("folderTB", " ");
                page().DoAction(WizardActions.GoNext);
                Assert.Equal("directory", page().StepName);
                type("folderTB", "/tmp/p009-profile");
                page().DoAction(WizardActions.GoNext);
                Assert.Equal("profil", page().StepName);
                // The accepted folder is taken up by the wizard.
                Assert.Equal("/tmp/p009-profile", wizard.SEFolderPath);

                // no name: the server is not asked
                type("descriptionTB", "first peer");
                page().DoAction(WizardActions.GoNext);
                Assert.Equal("profil", page().StepName);
                // The refusal shows as an error on the name box.
                Assert.NotEqual(string.Empty, wizard.ErrorProvider.GetError(page().Controls.Find("nameTB", true)[0]));
            }
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }
    }
}
