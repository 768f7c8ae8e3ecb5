using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZalreTix1_1.Wizard
{
    /// <summary>
    /// The wizard's header: the titles of the steps taken so far, the current one last (in bold).
    /// </summary>
    public class FollowPath : UserControl
    {
        private readonly List<Step> steps = new List<Step>();
        private readonly Label pathLabel = new Label();

        public FollowPath()
        {
            this.pathLabel.Dock = DockStyle.Fill;
            this.pathLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.pathLabel.Font = new Font(this.Font, FontStyle.Bold);
            this.Controls.Add(this.pathLabel);
        }

        /// <summary>
        /// The step last set; null before the first.
        /// </summary>
        public Step CurrentStep
        {
            get { return this.steps.Count == 0 ? null : this.steps[this.steps.Count - 1]; }
        }

        public void SetStep(string title, object ctxt)
        {
            this.steps.Add(new Step(title, ctxt));
            this.ShowPath();
        }

        public void RemoveLastStep()
        {
            if (this.steps.Count > 0)
                this.steps.RemoveAt(this.steps.Count - 1);
            this.ShowPath();
        }

        private void ShowPath()
        {
            List<string> titles = new List<string>();
            foreach (Step s in this.steps)
                titles.Add(s.Name);
            this.pathLabel.Text = string.Join(" > ", titles.ToArray());
        }
    }
}
