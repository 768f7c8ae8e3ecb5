namespace SEInterfaces.Remotable
{
    /// <summary>
    /// This interface allow to register a remote listener
    /// </summary>
    public interface IRemoteService
    {
        /// <summary>
        /// Allow the client to be notified from any service changes.
        /// </summary>
        /// <param name="url">the remoting client's url</param>
        void RegisterRemoteListener(string url);

        /// <summary>
        /// Remove the link between the client and the service
        /// </summary>
        /// <param name="url">the remoting client's url</param>
        void UnRegisterRemoteListener(string url);
    }
}
