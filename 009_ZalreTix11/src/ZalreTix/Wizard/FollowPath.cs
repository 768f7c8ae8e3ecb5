using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZalreTix.Wizard
{
    /// <summary>
    /// The wizard's path at its left: the titles of the steps taken, the current one in bold.
    /// </summary>
    public class FollowPath : Panel
    {
        private readonly List<Step> steps = new List<Step>();

        public FollowPath()
        {
            DoubleBuffered = true;
        }

        /// <summary>The step shown, null before the first.</summary>
        public Step CurrentStep
        {
            get { return steps.Count == 0 ? null : steps[steps.Count - 1]; }
        }

        /// <summary>Marks the current step done and adds the new one as current.</summary>
        public void SetStep(string title, object ctxt)
        {
            if (CurrentStep != null)
                CurrentStep.State = StepState.Done;
            var step = new Step(title, ctxt) { State = StepState.Current };
            step.StateChanged += delegate { Invalidate(); };
            steps.Add(step);
            Invalidate();
        }

        /// <summary>Drops the current step; the one before becomes current again.</summary>
        public void RemoveLastStep()
        {
            if (steps.Count == 0)
                return;
            steps.RemoveAt(steps.Count - 1);
            if (CurrentStep != null)
                CurrentStep.State = StepState.Current;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int y = 60;
            foreach (Step step in steps)
            {
                using (var font = new Font(Font, step.State == StepState.Current ? FontStyle.Bold : FontStyle.Regular))
                    TextRenderer.DrawText(e.Graphics, Com.EltaNex.Common.Localization.LocalizedString.Get(step.Name), font,
                        new Rectangle(4, y, Width - 8, 20), step.State == StepState.Current ? Color.Black : Color.DimGray, TextFormatFlags.EndEllipsis);
                y += 22;
            }
        }
    }
}
