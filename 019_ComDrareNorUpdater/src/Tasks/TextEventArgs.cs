/*
 * Immutable event data carrying one piece of log text, possibly ending with a line break, from a
 * task to its LogWrite subscribers.
 */
using System;

namespace Com.DrareNor.Updater.Tasks
{
    class TextEventArgs : EventArgs
    {
        readonly string text = null;
        public TextEventArgs(string txt) 
        {
            text = txt;
        }

        public string Text
        {
            get { return text; }
        }
    }
}
