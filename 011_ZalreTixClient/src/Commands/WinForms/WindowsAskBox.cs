/*
 * Asks a question in a WinForms dialog unless the configuration says the key should no longer be
 * asked. It records the user's "ask later" choice under the same key when the dialog is confirmed.
 */
using ZalreTix.Client.PM;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.Windows;
namespace ZalreTix.Client.Commands.WinForms
{
    class WindowsAskBox : AskBox
    {
        readonly bool okOnly = true;
        public WindowsAskBox(string key,string title, string message, bool okOnly)
            : base(key, title, message)
        {
            this.okOnly = okOnly;
        }
        public override int ShowDialog(object state)
        {
            // If the config says not to ask for this key, no dialog appears and 0 is returned, the
            // same value as a confirmed dialog.
            if (PMZalreTix.Root.ConfigManager.ShouldAsk(Key))
            {
                DialogBoxForm db = new DialogBoxForm()
                {
                    Message = LocalizedString.Get(this.Message),
                    Text = LocalizedString.Get(this.Title),
                    CancelButtonVisible = !okOnly
                };
                if (db.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Stores AskLater as its text form ("True" or "False") under Key, so ShouldAsk
                    // can read it the next time.
                    PMZalreTix.Root.ConfigManager.SetCustomValue(Key, db.AskLater.ToString());
                    return 0;
                }
                // Any result other than OK returns 1 and leaves the stored value unchanged.
                return 1;
            }
            return 0;
        }
    }
}
