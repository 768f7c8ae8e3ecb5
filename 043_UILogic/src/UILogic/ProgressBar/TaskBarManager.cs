using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using SEInterfaces;

namespace UILogic.ProgressBar
{
    /// <summary>
    /// The task windows of long operations (archiving): made by name, opened on the program's UI
    /// thread over the parent window, closed by the task when done.
    /// </summary>
    public static class TaskBarManager
    {
        /// <summary>
        /// Stays null until Init is called; until then, Open and Close run on the caller's thread.
        /// </summary>
        private static ISynchronizeInvoke uiThread;

        public static void Init(ISynchronizeInvoke ui)
        {
            uiThread = ui;
        }

        internal static ISynchronizeInvoke UIThread
        {
            get { return uiThread; }
        }

        /// <summary>
        /// A task window titled by the task's name (a message key).
        /// </summary>
        public static ITaskBar Get(TaskBarType type, string name)
        {
            TaskBar bar = new TaskBar();
            // The title is localized once, when the window is made; later changes to Title before
            // Open are used as set.
            bar.Title = LocalizedString.Get(name);
            return bar;
        }

        public static void Open(ITaskBar taskBar, IWin32Window parent)
        {
            if (uiThread != null && uiThread.InvokeRequired)
            {
                // BeginInvoke returns at once, so the window may not be shown yet when Open
                // returns. The re-entered call runs on the UI thread and opens the window there.
                uiThread.BeginInvoke(new Action<ITaskBar, IWin32Window>(Open), new object[] { taskBar, parent });
                return;
            }
            taskBar.Open(parent, FormCreatorProvider.FormCreator);
        }
    }

    /// <summary>
    /// A small window with the task's title, its steps (Entries) and a marquee progress bar;
    /// Close (from any thread) closes it and raises Closed once, on the window's (UI) thread as a
    /// form's Closed comes.
    /// </summary>
    public class TaskBar : ITaskBar
    {
        public event EventHandler Closed;

        private readonly Guid id = Guid.NewGuid();
        private readonly List<string> entries = new List<string>();
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();
        private Form form;
        private Label stepLabel;
        private bool closed;
        private bool insideClose;

        public TaskBar()
        {
            this.Width = 320;
            this.Height = 90;
            this.MaxItemCount = 1;
        }

        public bool IsClosed { get { return this.closed; } }
        public List<string> Entries { get { return this.entries; } }
        public Guid Id { get { return this.id; } }
        public string Title { get; set; }
        public int MaxItemCount { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool InsideClose { get { return this.insideClose; } }
        public ITaskTransition OpenTransition { get; set; }
        public ITaskTransition CloseTransition { get; set; }
        public object Tag { get; set; }
        public Dictionary<string, object> State { get { return this.state; } }

        public void Open(IWin32Window parent, IFormCreator frmCreator)
        {
            // Open after Close does nothing, so a task that closes before a queued Open runs gets
            // no window.
            if (this.closed) return;
            this.form = new Form();
            this.form.Text = this.Title;
            this.form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            // With no parent window, the task window is centred on the screen.
            this.form.StartPosition = parent != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            this.form.ClientSize = new System.Drawing.Size(this.Width, this.Height);
            this.form.ControlBox = false;
            this.stepLabel = new Label();
            this.stepLabel.Dock = DockStyle.Top;
            // Shows the first entry, or the title if there are none; entries added later appear
            // only through NextStep.
            this.stepLabel.Text = this.entries.Count > 0 ? LocalizedString.Get(this.entries[0]) : this.Title;
            System.Windows.Forms.ProgressBar bar = new System.Windows.Forms.ProgressBar();
            bar.Dock = DockStyle.Bottom;
            bar.Style = ProgressBarStyle.Marquee;
            this.form.Controls.Add(this.stepLabel);
            this.form.Controls.Add(bar);
            if (this.OpenTransition != null) this.OpenTransition.Start();
            this.form.Show(parent);
        }

        public void NextStep(params string[] args)
        {
            // Ignored until the window exists; only args[0] is used, as a message key.
            if (this.form == null) return;
            // Invoke is synchronous, so the calling thread waits until the label has been set.
            this.Invoke(delegate
            {
                if (args != null && args.Length > 0)
                    this.stepLabel.Text = LocalizedString.Get(args[0]);
            });
        }

        public void Close()
        {
            if (this.closed) return;
            // Set before the close is marshalled, so a second Close returns at once and Closed is
            // raised only once.
            this.closed = true;
            MethodInvoker close = delegate
            {
                if (this.form != null)
                {
                    // InsideClose reads true only while form.Close runs, so code called from it
                    // can tell this close apart from others.
                    this.insideClose = true;
                    if (this.CloseTransition != null) this.CloseTransition.Start();
                    this.form.Close();
                    this.insideClose = false;
                }
                // Raised even when the window was never opened.
                if (this.Closed != null)
                    this.Closed(this, EventArgs.Empty);
            };
            ISynchronizeInvoke ui = TaskBarManager.UIThread;
            if (ui != null && ui.InvokeRequired)
                ui.BeginInvoke(close, null);
            else
                close();
        }

        private void Invoke(MethodInvoker action)
        {
            // Expects form to be set; NextStep checks this before it calls here.
            if (this.form.InvokeRequired)
                this.form.Invoke(action);
            else
                action();
        }
    }
}
