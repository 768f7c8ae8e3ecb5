/*
 * Shows configurable dialog boxes through a form creator that must first be set with Init. The
 * main ShowDialog overload builds a dialog form, fills in its key, message, icon, buttons and
 * localized title on the form's own thread, then shows it modally through the same creator. The
 * shorter overloads only supply defaults: an empty title, the Information icon, OK and Cancel
 * buttons.
 */
using System;
using System.Windows.Forms;
using SEInterfaces;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Configuration;

namespace UILogic.Forms
{
    public static class DialogBox
    {
        private static IFormCreator formCreator;

        public static void Init(IFormCreator creator)
        {
            DialogBox.formCreator = creator;
        }

        public static bool ShouldAsk(string text)
        {
            // Only a stored value equal to "false", in any letter case, turns asking off; any
            // other value, or none at all, means ask.
            return !(string.Compare(AppConfigManager.GetCustomValue(text), "false", true) == 0);
        }

        public static DialogResult ShowDialog(IWin32Window parent, string key, string title, string message, MessageBoxIcon icon, MessageBoxButtons btns)
        {
            // Calling any overload before Init fails here, since every overload ends up in this
            // method.
            if (formCreator == null)
                throw new NullReferenceException("FormCreator is not initialized");
            IDialogBoxForm df = formCreator.CreateDialog(parent);
            // The setup is wrapped in a delegate so it can run on the thread that owns the dialog
            // form.
            MethodInvoker mi = delegate
            {
                df.Key = key;
                df.Message = message;
                df.MessageIcon = icon;
                df.MessageButtons = btns;
                // An empty title leaves the form's text unchanged; a non-empty one is used as a
                // localization key.
                if (!String.IsNullOrEmpty(title))
                    df.Form.Text = LocalizedString.Get(title);
            };
            if (df.Form.InvokeRequired)
                df.Form.Invoke(mi);
            else
                mi();
            // The result is whatever the form creator's modal show returns for this form.
            return formCreator.ShowFormDialog(parent, df.Form);
        }

        public static DialogResult ShowDialog(IWin32Window parent, string key, string title, string message, MessageBoxIcon icon)
        {
            // Defaults to OK and Cancel buttons.
            return ShowDialog(parent, key, title, message, icon, MessageBoxButtons.OKCancel);
        }

        public static DialogResult ShowDialog(IWin32Window parent, string key, string message, MessageBoxIcon icon)
        {
            return ShowDialog(parent, key, string.Empty, message, icon);
        }

        public static DialogResult ShowDialog(IWin32Window parent, string key, string message)
        {
            return ShowDialog(parent, key, message, MessageBoxIcon.Information);
        }

        public static DialogResult ShowDialog(IWin32Window parent, string key, string message, MessageBoxButtons btns)
        {
            // Keeps the caller's buttons but uses the Information icon and no title.
            return ShowDialog(parent, key, string.Empty, message, MessageBoxIcon.Information, btns);
        }
    }
}
