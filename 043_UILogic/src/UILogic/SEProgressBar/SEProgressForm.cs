/*
 * Progress window that counts processed file-system objects against a maximum the caller
 * accumulates. InitProgress raises the bar's maximum and PerformStep advances it by one object;
 * each first re-invokes itself on the UI thread when needed, so worker threads may call them. The
 * form starts Idle, and its State and FormType are only stored here, to be driven by
 * SEProgressFormManager.
 */
using System;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using SEInterfaces;

namespace UILogic.SEProgressBar
{
    public partial class SEProgressForm : CustomUIControls.SkinnableForm
    {
        public SEProgressForm()
        {
            InitializeComponent();
            lblMessage.Text = String.Empty;
            state = ProgressFormStateType.Idle;
            Icon = ImageHelper.GetIcon("image.LogoSE");
            LocalizedString.LocalizeComponents(this);
        }
        private ProgressFormStateType state;
        private ProgressFormType formType;
        int count = 0;
        string title0 = "notif_group_del";


        public int Count { get { return count; } }

        public ProgressFormType FormType { get => formType; set => formType = value; }
        public ProgressFormStateType State { get => state; set => state = value; }

        public void PerformStep(IFSObject fsObject)
        {
            if (lblMessage.InvokeRequired)
            {
                lblMessage.Invoke(new MethodInvoker(() => PerformStep(fsObject)));
            }
            else
            {
                LoadData(fsObject);
                progressBar.PerformStep();
            }
        }

        private void LoadData(IFSObject fsObject)
        {
            count++;
            lblMessage.Text = fsObject.FullPath;
            // Percent is integer-truncated and guarded against a zero maximum; e.g. count 50 of
            // maximum 200 gives 5000/200 = 25%.
            int perc = progressBar.Maximum == 0 ? 0 : (count * 100) / progressBar.Maximum;
            Text = String.Format("{0}% - {1}", perc, title0);
            lblResume.Text = String.Format("{0}/{1} - {2}%", count, progressBar.Maximum, perc);
        }

        /// <summary>
        /// Adds to the maximum rather than replacing it, so InitProgress(10) then InitProgress(5)
        /// gives 15; the designer starts it at 0.
        /// </summary>
        public void InitProgress(int n)
        {

            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke(new MethodInvoker(() => InitProgress(n)));
            }
            else
                progressBar.Maximum+= n;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
