/*
 * Remotable object that exposes group membership and the folder path held by Data, refusing every
 * call until the server context enables remote access.
 */
using System;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Global;
using ZalreTix.Server.State;

namespace ZalreTix.Server
{
    class XData : MarshalByRefObject, IXData
    {
        readonly IServerStateContext m_context;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Throws RemoteAccessNoReady when the context reports remote access as disabled. Each
        /// public member calls it first.
        /// </summary>
        void Assert()
        {
            if (! m_context.RemoteAccessEnabled) throw new RemoteAccessNoReady();
        }

        public XData(IServerStateContext context)
        {
            m_context = context;
        }

        /// <summary>
        /// Forwards to Data.IsMemberGroupID after the access check.
        /// </summary>
        public bool IsMemberGroupId(Guid groupId)
        {
            Assert();
            return Data.IsMemberGroupID(groupId);
        }

        public string GetSEFolder()
        {
            Assert();
            return Data.SEPath;
        }
    }
}
