/*
 * Exposes the shared FireWallManager to remote clients, forwarding UnBlock to it and reading its
 * PassThrough value as PathThrough.
 */
using System;
using System.Runtime.Remoting;
using ZalreTix.Remote.Server;

namespace ZalreTix.Server
{
    /// <summary>
    /// Implements Remote Service for testing server availability
    /// </summary>
    public class RemoteFireWallService : MarshalByRefObject, IFireWallService
    {
        readonly FireWallManager m_fire_manager;

        internal RemoteFireWallService()
        {
            m_fire_manager = FireWallManager.Instance;
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so it is not disconnected
        /// when left idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void UnBlock(object state)
        {
            m_fire_manager.UnBlock( state);
        }

        public bool PathThrough
        {
            get
            {
                return m_fire_manager.PassThrough;
            }
        }
    }
}
