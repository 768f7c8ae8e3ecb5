using System;
using System.Windows.Forms;

namespace SEInterfaces
{
    /// <summary>
    /// The form creator wants to be synchronized with a thread
    /// </summary>
    public interface IFormCreator
    {
        /// <summary>
        /// Control used to run work on the thread of the forms.
        /// </summary>
        Control Surface
        {
            // The control of the forms thread.
            get;
        }
        /// <summary>
        /// Creates a form of the given type, passing args to it.
        /// </summary>
        Form CreateForm(System.Type type, params object[] args);
        /// <summary>
        /// Creates a message dialog owned by owner.
        /// </summary>
        IDialogBoxForm CreateDialog(IWin32Window owner);
        /// <summary>
        /// Shows a form without waiting for it to close.
        /// </summary>
        void ShowForm(IWin32Window owner, Form formToShow);
        /// <summary>
        /// Shows a form modally and returns the user's choice.
        /// </summary>
        DialogResult ShowFormDialog(IWin32Window owner, Form formToShow);
    }
}
