namespace SEInterfaces.Windowing
{
    /// <summary>
    /// Url message list
    /// </summary>
    public enum WSEMessage : uint
    {
        /// <summary>
        /// This value sits in the WM_APP range at or above 0x8000, which keeps it apart from system
        /// window messages.
        /// </summary>
        WSE_STOP = (uint)(0x8001)
    }

    /// <summary>
    /// Message parameter.
    /// </summary>
    public enum WSEMessageType : uint
    {
        /// <summary>
        /// Exit
        /// </summary>
        WSET_STOPUI = 1
            , APP_STOP = 2
            , WSET_STOPALLUI = 3
    }
}
