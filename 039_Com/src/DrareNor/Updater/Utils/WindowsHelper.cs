/*
 * Shows dialogs owned by a given window handle, falling back to the form stored by Register, and
 * wraps a raw handle as an IWin32Window owner.
 */
using System;
using System.Windows.Forms;

namespace Com.DrareNor.Updater.Utils {
    class WindowsHelper
    {
        private static Form _main = null;

        public static void Register(Form main) {
            _main = main;
        }

        public static DialogResult ShowDialog(Form form, IntPtr hndl) {
            // Register must run before a zero handle is passed, since _main is read here.
            if (IntPtr.Zero == hndl) hndl = _main.Handle;
            if (IntPtr.Zero == hndl) return form.ShowDialog();
            return form.ShowDialog(new Win32Window(hndl));
        }
    }

    class Win32Window : IWin32Window {
        private IntPtr _hndl;
        public Win32Window(IntPtr ptr) {
            _hndl = ptr;
        }

        public IntPtr Handle {
            get { return _hndl; }
        }
    }
}
