/*
 * Shows an info box on the console and loops until the user types the number of one of its
 * buttons. That number is the dialog result.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.Commands
{
    class TerminalInfoBox : InfoBox
    {
        public TerminalInfoBox(IList<UIButton> buttons, string message, string title, System.Windows.Forms.MessageBoxIcon icon)
            : base(buttons, message, title, icon) { }

        /// <summary>
        /// Maps the icon to a one-character marker. Asterisk has the same value as Information in
        /// MessageBoxIcon, so ShowInfo shows "*", and any other icon gives an empty marker.
        /// </summary>
        private string IconText()
        {
            string cIcon = string.Empty;
            switch (Icon)
            {
                case System.Windows.Forms.MessageBoxIcon.Information:
                    cIcon = "*"; break;
                case System.Windows.Forms.MessageBoxIcon.Error:
                    cIcon = "X"; break;
                case System.Windows.Forms.MessageBoxIcon.Warning:
                    cIcon = "!"; break;
                case System.Windows.Forms.MessageBoxIcon.Question:
                    cIcon = "?"; break;
            }

            return cIcon;
        }

        public override int ShowDialog(object state)
        {
            while (true)
            {
                // The message is printed as received. Callers such as ShowAlert have already
                // localized it, and only the button labels are localized here. The title is not
                // printed.
                Console.Write("{0} [{1}]=>", Message, IconText());
                for (int i = 0; i < Buttons.Count; i++)
                {
                    Console.Write("{0}>{1} ", LocalizedString.Get(Buttons[i].Text), i);
                }
                Console.Write(":");
                int ix;
                // Text that is not a number, or a number outside 0..Count-1, repeats the whole
                // prompt. For example, with Yes and No buttons, "2" or "y" asks again and "1"
                // returns 1.
                if (int.TryParse(Console.ReadLine(), out ix))
                {
                    if ((ix >= 0) && (ix < Buttons.Count))
                    {
                        return ix;
                    }
                }
            }
        }
    }
}
