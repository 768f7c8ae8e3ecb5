/*
 * Event arguments carrying one DateTime, fixed at construction and read back through Date;
 * serializable.
 */
using System;

namespace ZalreTix.Remote.TimeBomb
{
    [Serializable]
    public class LastDateSaveArgs : EventArgs
    {
        private readonly DateTime date;

        public LastDateSaveArgs(DateTime date)
        {
            this.date = date;
        }

        public DateTime Date
        {
            get { return date; }
        }
    }
}
