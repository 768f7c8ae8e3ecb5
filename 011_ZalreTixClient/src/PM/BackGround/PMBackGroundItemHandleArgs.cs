using System;

namespace ZalreTix.Client.PM.BackGround
{
    /// <summary>
    /// A batch of items handled (Error null) or failed; a handler sets Cancel to stop the job.
    /// </summary>
    public class PMBackGroundItemHandleArgs : EventArgs
    {
        private readonly object item;
        private readonly Exception error;

        public PMBackGroundItemHandleArgs(object item) : this(item, null)
        {
        }

        public PMBackGroundItemHandleArgs(object item, Exception error)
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

        public bool Cancel { get; set; }
    }
}
