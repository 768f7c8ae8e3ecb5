using System;

namespace Com.EltaNex.Relay
{
    /// <summary>
    /// Result handed to the callback of a relayed send: the sender's state and whether the frame
    /// left on the relay connection.
    /// </summary>
    public struct AsyncRelayResult : IAsyncResult
    {
        readonly object asyncState;
        readonly bool completed;

        public AsyncRelayResult(object state, bool completed)
        {
            asyncState = state;
            this.completed = completed;
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return null; }
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }
    }
}
