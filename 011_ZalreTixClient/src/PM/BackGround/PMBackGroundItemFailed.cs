/*
 * Pairs an item that failed to process with the exception raised for it; both are set once in the
 * constructor and only read afterwards.
 */
using System;

namespace ZalreTix.Client.PM.BackGround
{
    public class PMBackGroundItemFailed
    {
        private readonly Exception error;
        private readonly object item;

        public PMBackGroundItemFailed(object item, Exception error)
        {
            this.item = item;
            this.error = error;
        }

        public object Item
        {
            get { return item; }
        }

        public Exception Error
        {
            get { return error; }
        }
    }
}
