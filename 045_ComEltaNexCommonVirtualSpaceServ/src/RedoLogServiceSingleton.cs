/*
 * Holds the single redo log service instance. The static constructor creates it as a
 * RedoLogManager the first time the class is used, and Get hands back that same instance every
 * time.
 */
#region using

using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Network;

#endregion

namespace Com.EltaNex.Common.VirtualSpaceService {
    /// <see cref="IRedoLogService"/>
    /// <see cref="RedoLogManager"/>
    public sealed class RedoLogServiceSingleton {

        /*******************
             Constructors
        ********************/
        static RedoLogServiceSingleton() {
            m_instance = new RedoLogManager();
        }

        /// <summary>
        /// A private constructor, so the class itself is never instantiated and only Get is used.
        /// </summary>
        private RedoLogServiceSingleton() { }

        /*******************
               Methods
        ********************/
        static public IRedoLogService Get() {
            return m_instance;
        }

        /*******************
               Fields
        ********************/
        private static IRedoLogService m_instance;

    }
}
