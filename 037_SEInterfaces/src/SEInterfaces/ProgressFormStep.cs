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
        Close,
        // names the callers of the other generation use
        STEP_1 = Creation,
        STEP_2 = Initialization,
        STEP_3 = Close
    }
}
