using System;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// The event args of registering the TaskPlayer
    /// </summary>
    public class TaskRegisteredArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the TaskPlayer is handled.
        /// </summary>
        public bool Handled { get; set; }
        /// <summary>
        /// Create a TaskRegisteredargs instance with handled is false.
        /// </summary>
        internal TaskRegisteredArgs()
        {
            // Registration therefore defaults to unhandled, which makes TaskPlayer start the task
            // itself.
            this.Handled = false;
        }
    }
}
