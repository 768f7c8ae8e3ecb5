using System.Windows.Forms;

namespace Com.EltaNex.Common.ToolBox.Validation
{
    /// <summary>
    /// Checks its control, shows its error label while the check fails, then runs the rest of the
    /// chain, so every failing field shows its label at once.
    /// </summary>
    public abstract class BaseValidator : IControlValidator
    {
        private readonly Control m_control;
        private readonly Control m_error_label;
        private IControlValidator m_next;

        protected BaseValidator(Control control, Control errorLabel)
        {
            m_control = control;
            m_error_label = errorLabel;
        }

        public IControlValidator NextValidator
        {
            get { return m_next; }
            set { m_next = value; }
        }

        /// <summary>
        /// True when this field and all that follow pass.
        /// </summary>
        public bool Validate()
        {
            bool valid = IsValid(m_control);
            if (m_error_label != null) m_error_label.Visible = !valid;
            bool rest = m_next == null || m_next.Validate();
            return valid && rest;
        }

        protected abstract bool IsValid(Control control);
    }
}
