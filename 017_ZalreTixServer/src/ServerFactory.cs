/*
 * Creates one core server and one remote server once, in static initializers; each property
 * returns that same instance on every call, so all callers share them.
 */
using ZalreTix.Remote.Server;

namespace ZalreTix.Server
{
    /// <summary>
    /// Gives access to the server instances.
    /// </summary>
    public class ServerFactory
    {
        static readonly ICoreServer coreServer = new PriroroCoreServer();

        static readonly RemoteServer remoteServer = new PriroroRemoteServer();

        public static ICoreServer CoreServerInstance
        {
            get { return coreServer; }
        }

        public static RemoteServer RemoteServerInstance
        {
            get { return remoteServer; }
        }
    }
}
