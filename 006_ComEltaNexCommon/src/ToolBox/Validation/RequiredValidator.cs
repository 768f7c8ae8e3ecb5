using System.Windows.Forms;

namespace Com.EltaNex.Common.ToolBox.Validation
{
    /// <summary>
    /// The field must hold more than white space.
    /// </summary>
    public class RequiredValidator : BaseValidator
    {
        public RequiredValidator(Control control, Control errorLabel)
            : base(control, errorLabel)
        {
        }

        protected override bool IsValid(Control control)
        {
            return StringUtilities.IsValid(control.Text);
        }
    }
}
