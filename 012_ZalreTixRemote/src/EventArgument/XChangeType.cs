namespace ZalreTix.Remote.EventArgument
{
    /// <summary>
    /// Kind of change made to an object.
    /// </summary>
    public enum XChangeType
    {
        /// <summary>
        /// Unknown is -1, so default(XChangeType) is Create, not Unknown.
        /// </summary>
        Unknown = -1,
        Create = 0,
        Modify = 1,
        Delete = 2,
        Created = Create
    }
}
