/*
 * Shows the progress of adding or deleting files. ProgressBarFormBehavior.Create attaches a
 * behavior to the form, and Init gives it an AbstractPanelBuilder whose Build puts a label and a
 * bar into a zone; setting ItemCount then sizes the bar. Each Progress call reaches the builder's
 * Step through the behavior, which sets the label and advances the bar one unit. For an add, the
 * behavior closes the form once the bar is full.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.Localization;

namespace Com.EltaNex.Applications.SEProgressBar
{
    /// <summary>
    /// The progress window of adding or deleting files: its zone holds the panel the builder of
    /// the operation makes; each Progress step moves the bar one item and names the item.
    /// </summary>
    public class SEProgramBarForm : Form
    {
        private readonly Panel zone;
        private ProgressBarFormBehavior behavior;
        /// <summary>
        /// Setting it forwards to the bar only when a behavior is already attached; a value set
        /// before that is stored but never reaches the bar.
        /// </summary>
        private int itemCount;

        public SEProgramBarForm()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(360, 80);
            this.zone = new Panel();
            this.zone.Dock = DockStyle.Fill;
            this.Controls.Add(this.zone);
        }

        public Control CustumizableZone
        {
            get { return this.zone; }
        }

        public ProgressBarFormBehavior FormBehavior
        {
            get { return this.behavior; }
            // Set by ProgressBarFormBehavior.Create when a behavior is made for this form.
            internal set { this.behavior = value; }
        }

        public int ItemCount
        {
            get { return this.itemCount; }
            set
            {
                this.itemCount = value;
                if (this.behavior != null) this.behavior.SetItemCount(value);
            }
        }

        public void Progress(IFSObject obj, params object[] args)
        {
            // Callable from a worker thread: there the step is queued with BeginInvoke and the
            // caller does not wait for it, while on the UI thread it runs at once.
            MethodInvoker step = delegate { this.behavior.Step(obj, args); };
            if (this.InvokeRequired) this.BeginInvoke(step);
            else step();
        }
    }

    /// <summary>
    /// What the window does for its operation: the title, and the panel's progress.
    /// </summary>
    public class ProgressBarFormBehavior
    {
        private readonly SEProgramBarForm form;
        private readonly ProgressBarType type;
        private AbstractPanelBuilder builder;

        private ProgressBarFormBehavior(SEProgramBarForm form, ProgressBarType type)
        {
            this.form = form;
            this.type = type;
        }

        public static ProgressBarFormBehavior Create(SEProgramBarForm form, ProgressBarType type)
        {
            ProgressBarFormBehavior behavior = new ProgressBarFormBehavior(form, type);
            form.FormBehavior = behavior;
            return behavior;
        }

        /// <summary>
        /// Must run before ItemCount is set or Progress is called, since both call into the
        /// builder.
        /// </summary>
        public void Init(AbstractPanelBuilder builder)
        {
            this.builder = builder;
            this.builder.Build();
        }

        public void DoOnShow(IWin32Window parent)
        {
            // AddFile gives the add title; every other type gets the delete title.
            this.form.Text = LocalizedString.Get(this.type == ProgressBarType.AddFile ? "Title.AddFiles" : "Title.Delete");
        }

        /// <summary>
        /// A text (string) replaces the step text.
        /// </summary>
        public void ChangeApparence(object arg)
        {
            if (arg is string) this.builder.SetText((string)arg);
        }

        internal void SetItemCount(int count)
        {
            this.builder.SetMaximum(count);
        }

        internal void Step(IFSObject obj, object[] args)
        {
            // The first argument wins when present and not null, so Progress(obj, "copy") shows
            // copy; otherwise the object's Name is shown, and with neither the text is empty.
            string text = args != null && args.Length > 0 && args[0] != null ? args[0].ToString() : (obj != null ? obj.Name : string.Empty);
            this.builder.Step(text);
            // the add's window ends with its last item (FolderLogic closes it only on a failure)
            if (this.type == ProgressBarType.AddFile && this.builder.Done)
                this.form.Close();
        }
    }

    /// <summary>
    /// Makes the progress panel of an operation in the window's zone: a step text and a bar.
    /// </summary>
    public class AbstractPanelBuilder
    {
        private readonly Control zone;
        private readonly Label label = new Label();
        private readonly ProgressBar bar = new ProgressBar();

        private AbstractPanelBuilder(Control zone)
        {
            this.zone = zone;
        }

        public static AbstractPanelBuilder Create(ProgressBarType type, Control zone)
        {
            return new AbstractPanelBuilder(zone);
        }

        internal void Build()
        {
            this.label.Dock = DockStyle.Top;
            this.label.AutoEllipsis = true;
            this.bar.Dock = DockStyle.Bottom;
            this.zone.Controls.Add(this.label);
            this.zone.Controls.Add(this.bar);
        }

        internal void SetMaximum(int count)
        {
            // Keeps the maximum at least 1: a count of 0 gives Maximum 1, so a single Step fills
            // the bar.
            this.bar.Maximum = Math.Max(count, 1);
        }

        internal bool Done
        {
            // With Maximum 3, this turns true after the third Step.
            get { return this.bar.Value >= this.bar.Maximum; }
        }

        internal void SetText(string text)
        {
            this.label.Text = text;
        }

        internal void Step(string text)
        {
            this.label.Text = text;
            // The check stops the value at Maximum, where ProgressBar would reject a higher value;
            // further steps only change the text.
            if (this.bar.Value < this.bar.Maximum) this.bar.Value++;
        }
    }
}
