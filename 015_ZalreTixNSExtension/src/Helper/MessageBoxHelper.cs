/*
 * Shows localized message boxes: titles and contents are resource keys resolved through
 * LocalizedString, with the arguments formatted into the content. ShowMessageSync picks the icon
 * from the title key's suffix, and the ShowError and ShowMessage overloads pass fixed error or
 * info title keys to it. AskConfirm shows a yes/no question and returns the user's choice, owned
 * by a control or a native window handle.
 */
using System;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.NSExtension.Helper
{
    public static class MessageBoxHelper
    {
        public static void ShowError(string key, params string[] args)
        {
            ShowError(null, key, args);
        }

        public static void ShowMessageSync(Control owner, string titleKey, string contentKey, params object[] args)
        {
            // Example: a title key ending in Error gets the error icon, one ending in Alert the
            // warning icon, any other the information icon.
            MessageBox.Show(owner, LocalizedString.Get(contentKey, args), LocalizedString.Get(titleKey), MessageBoxButtons.OK,
                titleKey.EndsWith("Error") ? MessageBoxIcon.Error : (titleKey.EndsWith("Alert") ? MessageBoxIcon.Warning : MessageBoxIcon.Information));
        }

        public static void ShowError(Exception ex)
        {
            // The content key here is a format text itself, and its argument is the exception's
            // full ToString output.
            ShowMessageSync(null, "Title.MessageBox.Error", "Unexpected Error: {0}", ex.ToString());
        }

        public static void ShowError(Control owner, string key, params string[] args)
        {
            ShowMessageSync(owner, "Title.MessageBox.Error", key, args);
        }

        public static void ShowMessage(string key, params string[] args)
        {
            ShowMessageSync(null, "Title.MessageBox.Info", key, args);
        }

        public static DialogResult AskConfirm(Control owner, string contentKey, params string[] args)
        {
            return MessageBox.Show(owner, LocalizedString.Get(contentKey, args), LocalizedString.Get("se_confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public static DialogResult AskConfirm(IntPtr hWnd, string contentKey, params string[] args)
        {
            // A zero handle falls back to the overload without an owner.
            if (hWnd == IntPtr.Zero)
                return AskConfirm(contentKey, args);

            IWin32Window owner = Windows.WindowsHelper.InternalWin32Window.FromHandle(hWnd);
            return MessageBox.Show(owner, LocalizedString.Get(contentKey, args), LocalizedString.Get("se_confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// The null owner binds to the Control overload, since IntPtr cannot be null.
        /// </summary>
        public static DialogResult AskConfirm(string contentKey, params string[] args)
        {
            return AskConfirm(null, contentKey, args);
        }

    }
}
