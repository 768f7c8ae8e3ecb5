using System;
using System.Windows.Forms;
using SEInterfaces.MsgBox;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// The message boxes of the application's registered MessageBoxHelper (SEInterfaces.MsgBox),
    /// for callers without a window handle at hand.
    /// </summary>
    public static class SEMessageBox
    {
        public static void ShowError(Exception ex)
        {
            // The helper is fetched through MessageBoxHelper.Get() on each call, never cached
            // here.
            MessageBoxHelper.Get().ShowError(ex);
        }

        public static void ShowError(String message)
        {
            MessageBoxHelper.Get().ShowError(message);
        }

        public static void ShowErrorSync(String message)
        {
            MessageBoxHelper.Get().ShowError(message);
        }

        public static void ShowMessage(String message)
        {
            MessageBoxHelper.Get().ShowInfo(message);
        }

        public static DialogResult ShowAlert(IWin32Window owner, String message)
        {
            // A null owner is passed as IntPtr.Zero, so the box opens without an owner window.
            return MessageBoxHelper.Get().ShowAlert(owner == null ? IntPtr.Zero : owner.Handle, message);
        }

        public static DialogResult ShowAlert(String message, params string[] args)
        {
            // The arguments go to the helper unchanged, to be filled into the message.
            return MessageBoxHelper.Get().ShowAlert(message, args);
        }
    }
}
