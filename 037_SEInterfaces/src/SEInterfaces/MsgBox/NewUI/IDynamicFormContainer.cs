/*
 * Describes a window host that exposes its form and a replaceable content control, and can flash.
 */
using System.Windows.Forms;

namespace SEInterfaces.MsgBox.NewUI {
    public interface IDynamicFormContainer {
        void StartFlash();
        Form Form { get; }
        Control Content { get; set; }
    }
}
