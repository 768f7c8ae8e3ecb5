/*
 * Shows a reply dialog for an instant message and keeps the text the user typed.
 */
using ZalreTix.Client.Windows;
using System.Windows.Forms;

namespace ZalreTix.Client.Commands.WinForms
{
    class WindowsPromptAnswerMessage : PromptMessage
    {
        readonly ZalreTix.Remote.Dto.XInstantMessage instantMessage;

        /// <summary>
        /// Stays empty until a dialog is confirmed with OK; a cancelled dialog keeps the previous
        /// value.
        /// </summary>
        string inputText = string.Empty;
        public WindowsPromptAnswerMessage(string title, string message, ZalreTix.Remote.Dto.XInstantMessage xim)
            : base(title, message, null)
        {
            this.instantMessage = xim;
        }

        #region PromptMessage Members

        public override string InputText
        {
            get
            {
                return this.inputText;
            }
        }

        public override int ShowDialog(object state)
        {
            MessageForm mf = new MessageForm();
            // Show the dialog;
            mf.Text = this.Title;
            mf.Comment = this.Message;
            mf.Message = this.instantMessage;

            // Shown without an owner and on the calling thread; returns 0 for OK and 1 for any
            // other result.
            DialogResult res = mf.ShowDialog();
            if (res == DialogResult.OK)
            {
                this.inputText = mf.UserText;
                return 0;
            }
            return 1;
        }

        #endregion


    }
}
