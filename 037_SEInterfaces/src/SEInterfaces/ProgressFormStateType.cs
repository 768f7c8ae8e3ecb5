namespace SEInterfaces
{
    /// <summary>
    /// Lifecycle state of a progress form.
    /// </summary>
    public enum ProgressFormStateType {
        /// <summary>
        /// Created and not yet started.
        /// </summary>
        Ready,   
        /// <summary>
        /// Work is in progress.
        /// </summary>
        Running,
        /// <summary>
        /// The form has been disposed.
        /// </summary>
        Disposed,
        // names the callers of the other generation use
        Idle = Ready,
        Closed = Disposed
    }
}
