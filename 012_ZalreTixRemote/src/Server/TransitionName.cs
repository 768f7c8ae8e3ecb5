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
    }
}
