namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// Transitions between startup states; WakeUp is the zero default.
    /// </summary>
    public enum TransitionName
    {
        WakeUp = 0,
        AlreadyRunning,
        Starting,
        SEPathNotFound,
        CreateProfile,
        StorageCreated,
        AbortException,
        PasswordRequired,
        UserProposePassword,
        CreateDabase,
        RestoreProfile,
        LicenseRequired,
        FireWallBlock,
        InvalidDataBase,
        /// <summary>
        /// The server's transitions (017 State): a step succeeded or not, start, abort, the end
        /// point is published, a profile password is given, it was wrong, the database holds no
        /// local peer, the firewall blocks.
        /// </summary>
        OK,
        NOK,
        Start,
        Abort,
        Registered,
        ProfilePassword,
        WrongPassword,
        PeerNotFound,
        FireWallBlocked,
    }
}
