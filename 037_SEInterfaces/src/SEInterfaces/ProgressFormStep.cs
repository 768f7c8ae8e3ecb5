namespace SEInterfaces
{
    /// <summary>
    /// Stage reported to a progress callback.
    /// </summary>
    public enum ProgressFormStep
    {
        /// <summary>
        /// The progress form is being created.
        /// </summary>
        Creation,
        /// <summary>
        /// The progress form is being initialised.
        /// </summary>
        Initialization,
        /// <summary>
        /// The progress form is closing.
        /// </summary>
        Close
    }
}
