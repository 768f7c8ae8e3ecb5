/*
 * Declares the internal contract for querying, setting and removing peer and group permissions on
 * objects. Many operations come in overloads that accept either a loaded object, a Permission or a
 * bare Guid, and removals are split into variants for one peer or all peers.
 */
using System;
using Com.EltaNex.Common.CalneDex.Permissions;
using System.Collections.Generic;
using SEInterfaces;
using Com.EltaNex.Common.PeerService;
using System.Data;

namespace Com.EltaNex.Common.CalneDex
{
    internal interface IPermissionManager
    {
        /// <summary>
        /// The result dictionary is passed by ref, so an implementation can fill the caller's
        /// instance or replace it outright; callers should read the variable after the call rather
        /// than keep an earlier reference.
        /// </summary>
        void GetChildrenRightId(Guid peerId, RightEnum r, ref Dictionary<Guid, Pair<string, Guid>> lstFid);

        void SavePermissionSons(Guid objId);

        void RemovePermissionAllPeers(IFSObject obj);

        /// <summary>
        /// Takes the caller's open transaction, so group-wide removal commits or rolls back
        /// together with the caller's other work.
        /// </summary>
        void RemoveAllGroupPermission(IDbTransaction tr, Guid groupId);

        void RemovePermissionAllPeers(Permission p);

        void RemovePermissionAllSonsAllPeers(IFSObject obj);
        void RemovePermissionAllSonsAllPeers(Guid objID);
        void RemovePermissionAllSonsAllPeers(Permission p);

        Permission GetPermission(Guid obj, Guid peer);

        Permission GetPermission(Guid obj, SEObjectTypes oTypes, Guid peer);

        void RemovePermissionAllSonsOnePeer(IFSObject obj, IPeer p);

        void RemovePermissionAllSonsOnePeer(Guid objectId, Guid peerId);

        List<PeerName_Permission> GetPermissionGroup(Guid oid);

        List<PeerName_Permission> GetDefaultPermPeersGroup(Guid oid);

        Dictionary<Guid, string> GetChildrenNoRightId(Guid parentId, Guid peerId, RightEnum r);

        void SetPermissionAllSonsOnePeer(Guid oid, Guid pid, int permValue);

        //
        // Functions needed for Publish, Subscribe, etc
        // (manipulate peer rights)
        //
        Dictionary<Guid, PeerName_Permission> GetCustomPermPeers(Guid oid, SEObjectTypes oType);
    }
}
