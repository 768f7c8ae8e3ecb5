/*
 * Console prompt types. TerminalPromptMessage reads a line of free text, then a button number, and
 * keeps the text only once a valid button is chosen. TerminalAnswerMessage carries no buttons and
 * throws NotSupportedException from both members.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote.Dto;
namespace ZalreTix.Client.Commands
{
    class TerminalPromptMessage : PromptMessage
    {
        private string inputText = string.Empty;
        public TerminalPromptMessage(string title, string message, IList<UIButton> btns)
            : base(title, message, btns){ }
        public override string InputText
        {
            get { return inputText; }
        }
        public override int ShowDialog(object state)
        {
            while (true)
            {
                Console.Write("**{0}:", LocalizedString.Get(Title));
                // The free-text answer is read before the buttons are listed. An invalid button
                // choice discards it and asks for both again.
                string reponse =Console.ReadLine();

                Console.Write("**Votre réponse: ");
                for (int i = 0; i < Buttons.Count; i++)
                {
                    Console.Write("[{0}]={1} # ", LocalizedString.Get(Buttons[i].Text),i);
                }
                int ix;
                if (int.TryParse(Console.ReadLine(), out ix))
                {
                    if ((ix >= 0) && (ix < Buttons.Count))
                    {
                        // InputText changes only here, so it stays empty until a valid button has
                        // been chosen.
                        this.inputText = reponse;
                        return ix;
                    }
                }
            }
        }
    }

    class TerminalAnswerMessage : PromptMessage
    {
        /// <summary>
        /// The instant message is not kept, and the button list passed to the base is null.
        /// </summary>
        public TerminalAnswerMessage(string title, string message,XInstantMessage xim)
            : base(title, message,null) { }
        public override string InputText
        {
            get { throw new NotSupportedException(); }
        }
        public override int ShowDialog(object state)
        {
            throw new NotSupportedException();
        }
    }
}
