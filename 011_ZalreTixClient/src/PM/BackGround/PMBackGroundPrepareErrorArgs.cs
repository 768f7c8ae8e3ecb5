/*
 * Event data holding one exception for the PrepareError event; its handler displays the error and
 * stops the worker.
 */
using System;

namespace ZalreTix.Client.PM.BackGround
{
    public class PMBackGroundPrepareErrorArgs : EventArgs
    {
        private readonly Exception error;

        public PMBackGroundPrepareErrorArgs(Exception error)
        {
            this.error = error;
        }

        public Exception Error
        {
            get { return error; }
        }
    }
}
