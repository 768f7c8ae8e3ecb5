using System.Windows.Forms;

namespace Com.EltaNex.Common.ToolBox
{
    public static class FormHelper
    {
        /// <summary>
        /// Makes b the button Enter presses on the form that holds c (a form, or a control on
        /// one); null leaves the form without one.
        /// </summary>
        public static void SetDefaultButton(Control c, IButtonControl b)
        {
            Form f = c as Form ?? (c == null ? null : c.FindForm());
            if (f != null) f.AcceptButton = b;
        }
    }
}
