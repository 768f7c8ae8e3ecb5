using System;
using System.Windows.Forms;

namespace Windows
{
    /// <summary>
    /// static class to show a dialogbox modal
    /// </summary>
    public partial class WindowsHelper
    {
        /// <summary>
        /// Parent for modal dialogs; must be registered before ShowDialog is called with a zero
        /// handle.
        /// </summary>
        static Form _main = null;
        /// <summary>
        /// register the main-form. The mainform receives the Cancel-command from the user
        /// </summary>
        /// <param name="main">the mainform of application</param>
        public static void Register(Form main)
        {
            _main = main;
        }

        /// <summary>
        /// Shows a form as a modal dialog if a win32 handle is passed otherwise processing 
        /// continues as a normal Form.
        /// </summary>
        /// <param name="form">the form to be shown</param>
        /// <param name="hndl">the parent window handle (only win32)</param>
        /// <returns>DialogResult</returns>
        public static DialogResult ShowDialog(Form form, IntPtr hndl)
        {
            // A zero handle falls back to the main form, and throws if Register has not been
            // called.
            if (IntPtr.Zero == hndl) hndl = _main.Handle;
            if (IntPtr.Zero == hndl) return form.ShowDialog();
            else return form.ShowDialog(new Win32Window(hndl));
        }
    }

    /// <summary>
    /// Wraps a raw window handle so that it can be passed as a dialog owner.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        private IntPtr _hndl;

        public Win32Window(IntPtr ptr)
        {
            _hndl = ptr;
        }

        public IntPtr Handle
        {
            get { return _hndl; }
        }
    }


}
