using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// The "please wait" window shown while the application starts or works at length. Dialogs
    /// that come up meanwhile suspend it and resume it when they close; suspensions nest.
    /// </summary>
    public static class WaitFormManager
    {
        private static Form m_form;
        private static bool m_visible;
        private static int m_suspended;

        public static bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; Update(); }
        }

        public static void SuspendVisibility()
        {
            m_suspended++;
            Update();
        }

        public static void ResumeVisibility()
        {
            // Extra resumes are ignored, so the count never drops below zero.
            if (m_suspended > 0) m_suspended--;
            Update();
        }

        public static void CloseWaitForm()
        {
            m_visible = false;
            // Suspensions are reset too, so the next Visible = true shows a form at once.
            m_suspended = 0;
            Form f = m_form;
            // The field is cleared before closing, so a later Update creates a new form instead of
            // touching the closed one.
            m_form = null;
            if (f != null) Run(f, delegate { f.Close(); f.Dispose(); });
        }

        private static void Update()
        {
            // The form shows only while Visible is set and no suspension is pending.
            bool show = m_visible && m_suspended == 0;
            // The form is created lazily, on the calling thread, and that thread then owns it.
            if (show && m_form == null) m_form = CreateForm();
            Form f = m_form;
            if (f == null) return;
            Run(f, delegate
            {
                // Refresh paints at once, since the thread doing the long work may not process
                // paint messages meanwhile.
                if (show) { f.Show(); f.Refresh(); }
                else f.Hide();
            });
        }

        /// <summary>
        /// Runs the action on the thread that made the form.
        /// </summary>
        private static void Run(Form f, MethodInvoker action)
        {
            // Invoke waits until the form's thread has run the action.
            if (f.IsHandleCreated && f.InvokeRequired) f.Invoke(action);
            else action();
        }

        private static Form CreateForm()
        {
            Form f = new Form();
            f.FormBorderStyle = FormBorderStyle.FixedSingle;
            f.ControlBox = false;
            f.ShowInTaskbar = false;
            f.TopMost = true;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.ClientSize = new Size(300, 60);
            f.Text = LocalizedString.Get("Title.Wait");
            Label l = new Label();
            l.Dock = DockStyle.Fill;
            l.TextAlign = ContentAlignment.MiddleCenter;
            l.Text = LocalizedString.Get("Message.PleaseWait");
            f.Controls.Add(l);
            return f;
        }
    }
}
