using System;
using Com.EltaNex.Common.Global;

namespace Com.DrareNor.Common.Global
{
    /// <summary>
    /// The progress of one task: a range Min..Max (Min -1 while its size is not known), the step
    /// reached, the text of that step and a state. ProgressChanged follows every change.
    /// </summary>
    public class Progress
    {
        public event EventHandler ProgressChanged;
        public event EventHandler ProgressCancel;
        public event EventHandler ProgressPaused;
        public event EventHandler ProgressContinue;

        private int m_min;
        private int m_max;
        private int m_value;
        private string m_text = string.Empty;
        private string m_title = string.Empty;
        private bool m_can_be_cancelled;
        private ProgressState m_state = ProgressState.Created;

        public int Min
        {
            get { return m_min; }
            set { m_min = value; OnChanged(); }
        }

        public int Max
        {
            get { return m_max; }
            set { m_max = value; OnChanged(); }
        }

        public int Value
        {
            get { return m_value; }
        }

        public string Text
        {
            get { return m_text; }
        }

        public string ProgressTitle
        {
            get { return m_title; }
            set { m_title = value; OnChanged(); }
        }

        public bool CanBeCancelled
        {
            get { return m_can_be_cancelled; }
            set { m_can_be_cancelled = value; }
        }

        public ProgressState State
        {
            get { return m_state; }
        }

        public bool Cancelled
        {
            get { return m_state == ProgressState.Cancelled; }
        }

        /// <summary>
        /// 0 to 100; 0 while the range is not known.
        /// </summary>
        public int Percentage
        {
            get
            {
                // A negative Min marks an unknown size; an empty or reversed range also gives 0,
                // which avoids dividing by zero.
                if (m_min < 0 || m_max <= m_min) return 0;
                // Example: Min 0, Max 8, Value 3 gives 300 / 8 = 37 (integer division); a Value
                // past Max is capped at 100.
                return Math.Min(100, Math.Max(0, (m_value - m_min) * 100 / (m_max - m_min)));
            }
        }

        public void Start(string text)
        {
            // Value starts at Min, or at 0 while Min is -1 (size unknown).
            m_value = Math.Max(m_min, 0);
            SetState(ProgressState.Running, text);
        }

        /// <summary>
        /// One step further; the parts make the step's text.
        /// </summary>
        public void Next(params string[] text)
        {
            // Value may pass Max; Percentage caps it.
            m_value++;
            // The state is kept as it is, so Next after Cancel leaves the task Cancelled. Null
            // parts become empty and each part is trimmed.
            SetState(m_state, String.Join(" ", Array.ConvertAll(text, delegate(string s) { return s == null ? string.Empty : s.Trim(); })));
        }

        public void Complete(string text)
        {
            // Without a valid range, Value is left where it is.
            if (m_max > m_min) m_value = m_max;
            SetState(ProgressState.Completed, text);
        }

        public void Failed(string text)
        {
            SetState(ProgressState.Failed, text);
        }

        /// <summary>
        /// Asks the task to stop; without CanBeCancelled nothing happens.
        /// </summary>
        public void Cancel()
        {
            // A completed or failed task cannot be cancelled. ProgressCancel is raised before the
            // state changes, so its handlers still see the old state.
            if (!m_can_be_cancelled || m_state == ProgressState.Completed || m_state == ProgressState.Failed) return;
            if (ProgressCancel != null) ProgressCancel(this, EventArgs.Empty);
            SetState(ProgressState.Cancelled, m_text);
        }

        private void SetState(ProgressState state, string text)
        {
            m_state = state;
            // Text is never null.
            m_text = text ?? string.Empty;
            OnChanged();
        }

        private void OnChanged()
        {
            if (ProgressChanged != null) ProgressChanged(this, EventArgs.Empty);
        }
    }
}
