namespace SEInterfaces.Remotable
{
    /// <summary>
    /// Shell-side services the background service can call.
    /// </summary>
    public interface IRemoteGlobalService
    {
        /// <summary>
        /// Starts a new explorer
        /// </summary>
        void OpenNewExplorer();

        /// <summary>
        /// Returns the path to the SE folder
        /// </summary>
        string SEPath { get;}
        /// <summary>
        /// Returns the path to the temporary directory of the shell
        /// </summary>

        string ShellTempDirectory { get;}
    }
}
