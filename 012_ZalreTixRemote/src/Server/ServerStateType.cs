namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// Server startup and run states; Begin is the zero default.
    /// </summary>
    public enum ServerStateType
    {
        Begin = 0,
        IsNew,
        Stop,
        Started,
        PrimaryLayerBegining,
        WaitingForSEPath,
        PrimaryLayerEnding,
        InitContent,
        InitSEComponent,
        ConnectingStorage,
        WaitingFireWall,
        VerifyLicense,
        /// <summary>
        /// The server's names of the same states (017 State).
        /// </summary>
        New = IsNew,
        Stopping = Stop,
        PrimaryLayerInit = PrimaryLayerBegining,
        PrimaryLayerEndInitState = PrimaryLayerEnding,
        ContentManagerInit = InitContent,
        SEComponentInit = InitSEComponent,
        Server_Firewall_Required_For_Wan = WaitingFireWall,
        Server_Verify_License = VerifyLicense,
        /// <summary>
        /// The states that wait for the user: a profile to create, its password, a profile to
        /// restore.
        /// </summary>
        CreatingDatabase,
        WaitingPassword,
        RestoringProfile
    }
}
