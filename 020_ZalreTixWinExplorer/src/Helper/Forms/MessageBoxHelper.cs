using System;
using System.Windows.Forms;
using static global::Windows.WindowsHelper;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.Localization;

namespace ZalreTixWinExplorer.Helper.Forms
{
    /// <summary>
    /// Helper class to show message boxes
    /// </summary>
    public static class MessageBoxHelper
    {
        /// <summary>
        /// Shows a error message
        /// </summary>
        /// <param name="key">message label key</param>
        /// <param name="args">arguments</param>
        public static void ShowError(string key, params string[] args)
        {
            // The null goes to the Control overload, so the box has no owner window.
            MessageBoxHelper.ShowError(null, key, args);
        }

        /// <summary>
        /// Shows a messagebox
        /// </summary>
        /// <param name="owner">owner whom created the MessageBox</param>
        /// <param name="titleKey">(localized) title</param>
        /// <param name="contentKey">(localized) message</param>
        /// <param name="args">message arguments</param>
        public static void ShowMessageSync(Control owner, string titleKey, string contentKey, params object[] args)
        {
            // The icon follows the title key's suffix: "Error" gives an error icon, "Alert" a
            // warning, and anything else an information icon. A null titleKey throws here.
            MessageBox.Show(owner,
                        LocalizedString.Get(contentKey, args),
                        LocalizedString.Get(titleKey),
                        MessageBoxButtons.OK,
                        titleKey.EndsWith("Error") ? MessageBoxIcon.Error : 
                        (titleKey.EndsWith("Alert") ? MessageBoxIcon.Warning : MessageBoxIcon.Information));
        }


        /// <summary>
        /// Shows the exception message
        /// </summary>
        /// <param name="ex">the exception thrown</param>
        public static void ShowError(Exception ex)
        {
            // Logged before the box is shown, so the full exception, stack trace included, is
            // recorded even if the modal box is never dismissed.
            LogHelper.WriteLine(ex.ToString(), true);
            // The exception text is passed as the single format argument of the content key.
            MessageBoxHelper.ShowMessageSync(null, "Title.MessageBox.Error", 
                "Unexpected Error: {0}", ex.ToString());
        }

        /// <summary>
        /// Shows a error message
        /// </summary>
        /// <param name="key">message label key</param>
        /// <param name="owner">owner whom created the MessageBox</param>
        /// <param name="args">arguments</param>
        public static void ShowError(Control owner, string key, params string[] args)
        {
            // The log receives the localized text with its arguments already filled in, the same
            // text the user sees.
            LogHelper.WriteLine(LocalizedString.Get(key, args), true);

            MessageBoxHelper.ShowMessageSync(owner, "Title.MessageBox.Error", key, args);
        }

        /// <summary>
        /// Shows an information message
        /// </summary>
        /// <param name="key">message label key</param>
        /// <param name="args">message arguments</param>
        /// 
        public static void ShowMessage(string key, params string[] args)
        {
            MessageBoxHelper.ShowMessageSync(null, "Title.MessageBox.Info", key, args);
        }

        /// <summary>
        /// Show a question message and returns true if answer is yes, false otherwise
        /// </summary>
        /// <param name="owner">owner whom created the MessageBox</param>
        /// <param name="contentKey">message label key</param>
        /// <param name="args">message arguments</param>
        /// <returns>true if answer is yes, false otherwise</returns>
        /// 
        public static DialogResult AskConfirm(Control owner, string contentKey, params string[] args)
        {
            return MessageBox.Show(owner,
                        LocalizedString.Get(contentKey, args),
                        LocalizedString.Get("se_confirm"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

        }

        /// <summary>
        /// Show a question message and returns true if answer is yes, false otherwise
        /// </summary>
        /// <param name="hWnd">The handle to the owner window</param>
        /// <param name="contentKey">The message key to show</param>
        /// <param name="args">The arguments</param>
        /// <returns>DialogResult</returns>
        public static DialogResult AskConfirm(IntPtr hWnd, string contentKey, params string[] args)
        {
            // A zero handle falls back to an unowned box instead of wrapping an invalid window.
            if (hWnd == IntPtr.Zero)
                return AskConfirm(contentKey, args);

            // The raw handle is wrapped so it can serve as the IWin32Window owner, keeping the
            // dialog modal to that window.
            InternalWin32Window win32Window = InternalWin32Window.FromHandle(hWnd);

            return MessageBox.Show(win32Window,
                        LocalizedString.Get(contentKey, args),
                        LocalizedString.Get("se_confirm"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);
        }


        /// <summary>
        /// Show a question message and returns true if answer is yes, false otherwise
        /// </summary>
        /// <param name="contentKey">message label key</param>
        /// <param name="args">message arguments</param>
        /// <returns>true if answer is yes, false otherwise</returns>
        public static DialogResult AskConfirm(string contentKey, params string[] args)
        {
            // A null literal can't convert to IntPtr, so this resolves to the Control overload and
            // shows an unowned box.
            return MessageBoxHelper.AskConfirm(null, contentKey, args);
        }
    }
}
