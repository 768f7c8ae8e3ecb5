namespace ZalreTix.Remote
{
    /// <summary>
    /// Own action delegates, with up to three arguments, for use on .NET Framework 2.0.
    /// </summary>
    public delegate void ZalreTixAction();

    public delegate void ZalreTixAction<T>(T t);

    public delegate void ZalreTixAction<T1, T2>(T1 t1, T2 t2);

    public delegate void ZalreTixAction<T1, T2, T3>(T1 t1, T2 t2, T3 t3);

    /// <summary>
    /// Summary description for IExplorerBridge.
    /// </summary>
    public interface IExplorerBridge
    {
        /// <summary>
        /// This method is called each time explorer is connected to the current client.
        /// </summary>
        void Init();

        /// <summary>
        /// Starts the remote server for this bridge.
        /// </summary>
        void StartRemoteServer();
    }
}
