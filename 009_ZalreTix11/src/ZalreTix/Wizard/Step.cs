/*
 * Holds a named step with an untyped context object and a state that starts as ToBeDone, raising
 * StateChanged only when an assignment changes the state.
 */
using System;

namespace ZalreTix.Wizard
{
    public class Step
    {
        private readonly string name;
        private readonly object context;

        private StepState state = StepState.ToBeDone;

        public event EventHandler StateChanged;

        public Step(string name, object ctxt) {
            this.name = name;
            context = ctxt;
        }

        public string Name
        {
            get { return name; }
        }

        public object Context
        {
            get { return context; }
        }

        public StepState State
        {
            get { return state; }
            set
            {
                // Assigning the current value again is ignored, so listeners get one event per
                // real transition.
                if (state != value)
                {
                    state = value;
                    OnStateChanged();
                }
            }
        }

        private void OnStateChanged()
        {
            // The null check skips raising the event when nobody has subscribed.
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }
    }
}
