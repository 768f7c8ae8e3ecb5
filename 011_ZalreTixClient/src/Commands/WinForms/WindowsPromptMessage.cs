/*
 * Shows a message prompt in a MessageEditor that is created once with the object, so the text the
 * user typed stays readable through InputText after the dialog closes.
 */
using System.Collections.Generic;
using ZalreTix.Client.Windows;
using Com.EltaNex.Common.Localization;
using System.Windows.Forms;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.Commands.WinForms
{
    /// <summary>
    /// Represente un message de type Windows
    /// </summary>
    public class WindowsPromptMessage : PromptMessage
    {
        readonly MessageEditor me = new MessageEditor();

        public WindowsPromptMessage(string title, string message, IList<UIButton> btns) : base(title, message, btns)
        {
        }

        /// <summary>
        /// Texte saisi par l'utilisateur
        /// </summary>
        public override string InputText
        {
            get { return this.me.UserText; }
        }

        /// <summary>
        /// Affiche le message
        /// </summary>
        public override int ShowDialog(object state)
        {
            // Buttons are applied again on every call, so a prompt shown twice uses its current
            // button list.
            this.me.SetButtons(this.Buttons);

            this.me.Text = LocalizedString.Get(this.Title);
            this.me.Message = LocalizedString.Get(this.Message);
            this.me.MaxLength = this.MaxLength;

            MethodInvoker mi = delegate { this.me.ShowDialog(); };

            // When the factory's container belongs to another thread, the editor is shown through
            // Invoke, which waits for it to close before ReturnValue is read.
            Control ctr = PMZalreTix.Root.PromptFactory.Container;

            if (ctr != null && ctr.InvokeRequired)
                ctr.Invoke(mi);
            else
                this.me.ShowDialog();
            return this.me.ReturnValue;
        }
    }
}
