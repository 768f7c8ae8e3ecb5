/*
 * Remotable front for permission queries: each call goes to the static PermissionManager, with
 * either an explicit peer id or the local peer. One instance is created at static initialisation
 * and returned by Get, and its lifetime lease never expires.
 */
using System;
using System.Collections.Generic;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    public class RemotePermissionManager : RemoteService, IRemotePermissionManager
    {
        private static readonly RemotePermissionManager instance = new RemotePermissionManager();

        private readonly IPeerService m_peer_service;

        public static IRemotePermissionManager Get()
        {
            return instance;
        }

        private RemotePermissionManager()
        {
            m_peer_service = PeerServiceSingleton.Get();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Permission GetPermission(Guid obj, Guid peer)
        {
            return PermissionManager.GetPermission(obj, peer);
        }

        /// <summary>
        /// Uses Data.PeerId as the peer, whereas CheckPermission takes the local id from the peer
        /// service.
        /// </summary>
        public Permission GetPermission(Guid obj)
        {
            return PermissionManager.GetPermission(obj, Data.PeerId);
        }

        public bool CheckPermission(Guid obj, RightEnum right)
        {
            Permission p = PermissionManager.GetPermission(obj, m_peer_service.Local.Id);
            return p.hasPerm(right);
        }

        public IList<Rights> GetRights()
        {
            return (Rights.RightsList);
        }
    }
}
