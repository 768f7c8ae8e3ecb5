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
        VerifyLicense
    }
}
