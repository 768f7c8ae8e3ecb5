/*
 * Keeps per-peer access rights on documents, folders and groups in the t_peer_right table, one row
 * per peer and object. The row for peer Guid.Empty holds the object's default right, and a missing
 * row or the inherit value means the object follows its parent. PermissionManager is a static
 * facade: a few operations run their own SQL here, while most reads and bulk removals go to one
 * shared NonRecursivePermissionManager. The save methods first work out whether the current peer
 * (Data.PeerId) sees a change and raise PermissionChanged, or ModePermissionChanged for a group
 * moderator, and only then rewrite the rows. Handlers get a null sender and arguments whose peer
 * and object are reloaded from their ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;

// Namespace
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;

using Com.EltaNex.Common.Db.Access;

namespace Com.EltaNex.Common.CalneDex.Permissions
{
    /// <summary>
    /// Mutable pair of a RightEnum value and a ChildrenWithRight flag, with no logic of its own.
    /// </summary>
    public class RightMatch
    {
        private RightEnum right;
        private bool childrenWithRight;

        public RightEnum Right
        {
            get { return right; }
            set { right = value; }
        }


        public bool ChildrenWithRight
        {
            get { return childrenWithRight; }
            set { childrenWithRight = value; }
        }


    }
    public class PermissionManager
    {
        /// <summary>
        /// Backing delegates for the two static events; the add and remove accessors are marked
        /// Synchronized, which for static members locks on the type, so concurrent subscriptions do
        /// not lose each other.
        /// </summary>
        private static EventHandler<PermissionChangedArgs> permissionChanged;
        private static EventHandler<PermissionChangedArgs> modePermissionChanged;

        public static event EventHandler<PermissionChangedArgs> PermissionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                permissionChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                permissionChanged -= value;
            }
        }

        public static event EventHandler<PermissionChangedArgs> ModePermissionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                modePermissionChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                modePermissionChanged -= value;
            }
        }

        /// <summary>
        /// Raised with a null sender because the manager is static; with no subscribers nothing
        /// happens.
        /// </summary>
        private static void OnModePermissionChanged(PermissionChangedArgs e)
        {
            if (modePermissionChanged != null)
            {
                modePermissionChanged(null, e);
            }
        }


        private static void OnPermissionChanged(PermissionChangedArgs e)
        {
            if (permissionChanged != null)
            {
                permissionChanged(null, e);
            }
        }


        /// <summary>
        /// Carries the changed object and the peer concerned, built either from loaded objects or
        /// from their ids.
        /// </summary>
        public class PermissionChangedArgs : EventArgs
        {
            private readonly IPeer p;
            private readonly IFSObject obj;

            public IPeer peer
            {
                get { return p; }
            }

            public IFSObject Object
            {
                get { return obj; }
            }
            public PermissionChangedArgs(IFSObject Obj, IPeer per)
            {
                obj = Obj;
                p = per;
            }
            /// <summary>
            /// Loads the peer from PeerId, then resolves ObjId by trying a group, then a document,
            /// then a folder; the first non-null load wins, and an id matching none leaves Object
            /// null.
            /// </summary>
            public PermissionChangedArgs(Guid ObjId, Guid PeerId)
            {
                p = (IPeer)Peer.m_manager.LoadPeerById(PeerId);
                IFSObject tmp = Group.m_manager.LoadGroupById(ObjId);
                obj = (IGroup)tmp;
                if (tmp == null)
                {
                    tmp = Document.m_manager.LoadDocumentById(ObjId);
                    obj = (IDocument)tmp;
                    if (tmp == null)
                    {
                        obj = (IFolder)Folder.m_manager.LoadFolderById(ObjId);
                    }
                }
            }

        }
        /// <summary>
        /// Statements on t_peer_right, keyed by peer (fk_peer_id) and object (fk_DocOrFold_id) with
        /// a single int permission per pair.
        /// </summary>
        static readonly string sqlAddPermission = "insert into t_peer_right(pk_peer_right_id,fk_peer_id,fk_DocOrFold_id,permission) values(@peerRight,@peer,@objID,@perm)";
        static readonly string sqlselectPermission = "select permission from t_peer_right where fk_peer_id = @peer and fk_DocOrFold_id = @objID";
        static readonly string sqlRemovePermissionPerm = "delete from t_peer_right where fk_peer_id = @peer and fk_DocOrFold_id= @objID";
        static readonly string sqlUpdatePermission = "update t_peer_right set permission = @perm where fk_peer_id = @peer and fk_DocOrFold_id = @objID";
        /// <summary>
        /// Deletes one peer's rows on every folder and document whose fk_group_id is the group; the
        /// same group id is bound twice, once for each branch of the union.
        /// </summary>
        static readonly string sqlRemovePermPeerGroup = "delete from t_peer_right where fk_peer_id = @peerId and fk_DocOrFold_id in (select pk_folder_id from t_folder where fk_group_id = @groupId0 " +
            " union all select pk_document_id from t_document where fk_group_id = @groupId1)";

        /// <summary>
        /// Shared delegate for reads and bulk removals, created once with the class and never
        /// replaced because it is readonly.
        /// </summary>
        private static readonly IPermissionManager nonRecursivePermManager = new NonRecursivePermissionManager();

        /// <summary>
        /// True when the peer has no row (null or DBNull from the scalar) or its row holds the
        /// inherit value; a stored value must be an int for the unboxing cast.
        /// </summary>
        public static bool IsInheritPermission(Guid oid, Guid pid)
        {
            object val = DbManager.ExecuteScalar(null, sqlselectPermission, DbManager.GetDbParameter("@peer", pid), DbManager.GetDbParameter("@objID", oid));
            if (val == null || val is DBNull) return true;
            return ((int)val == Permission._INHERIT_RIGHT_FOLDER);
        }
      
        /// <summary>
        /// Only the keys of lstfid are used; the names and ids inside the pairs are ignored. The
        /// cast to the concrete class always succeeds because the field is created as
        /// NonRecursivePermissionManager, and lstPerm is handed on by reference to that call.
        /// </summary>
        public static void GetChildrenRight(Guid peerId, Dictionary<Guid, SEInterfaces.Pair<String, Guid>> lstfid, ref Dictionary<Guid, PeerObjectAndPermission> lstPerm)
        {
            List<Guid> childrenId = new List<Guid>();
            foreach (KeyValuePair<Guid, SEInterfaces.Pair<String, Guid>> kv in lstfid)
                childrenId.Add(kv.Key);

            ((NonRecursivePermissionManager)nonRecursivePermManager).GetChildrenRight(peerId, null, childrenId, ref lstPerm);
        }
        public static void RemovePermPeerGroup(Guid groupId, Guid peerId)
        {
            DbManager.ExecuteNonQuerySimple(null, sqlRemovePermPeerGroup, DbManager.GetDbParameter("@groupId0", groupId), DbManager.GetDbParameter("@groupId1", groupId), DbManager.GetDbParameter("@peerId", peerId));
        }

        public static Dictionary<Guid, string> GetChildrenNoRightId(Guid parentId, Guid peerId, RightEnum r)
        {
            Dictionary<Guid, string> lstDocId = nonRecursivePermManager.GetChildrenNoRightId(parentId, peerId, r);
            return lstDocId;
        }

        /// <summary>
        /// Shorthand that forces every custom entry to be written.
        /// </summary>
        public static void saveCustom(int defaultPerm, List<Permission> lstCustomPerm)
        {
            saveCustom(defaultPerm, lstCustomPerm, true);
        }

        /// <summary>
        /// With force, each entry goes through AddOrUpdatePermission; without it, entries equal to
        /// defaultPerm are skipped, e.g. defaultPerm 3 with entries 3 and 5 writes only the 5. A
        /// skipped entry leaves any row already stored for that peer as it is.
        /// </summary>
        public static void saveCustom(int defaultPerm, List<Permission> lstCustomPerm, bool force)
        {
            foreach (Permission permission in lstCustomPerm)
            {
                if (force) AddOrUpdatePermission(permission);
                else
                    if (defaultPerm != permission.Perm)
                    {
                        AddOrUpdatePermission(permission);
                    }
            }
        }

        /// <summary>
        /// True only when the parent's peer list and lstCustomPerm have the same count and each
        /// parent Permission is found in lstCustomPerm by List.Contains; order does not matter, a
        /// null list gives false and two empty lists give true.
        /// </summary>
        private static bool compareCustomParent(Guid parentId, List<Permission> lstCustomPerm)
        {
            bool compare = true;
            List<PeerName_Permission> peerParent = GetPermissionGroup(parentId);
            if (lstCustomPerm == null || peerParent.Count != lstCustomPerm.Count)
                compare = false;
            if (compare)
            {
                foreach (PeerName_Permission parent in peerParent)
                {
                    if (!lstCustomPerm.Contains(parent.Perm))
                    {
                        compare = false;
                        break;
                    }
                }
            }
            return compare;
        }

        /// <summary>
        /// Saves the rights of a new object (its default plus per-peer customs), after optionally
        /// telling the current peer that its own right changed; notifications are raised before any
        /// row is written.
        /// </summary>
        public static void SaveOnCreate(Guid gid, List<Permission> lstCustomPerm, Guid parentId, Permission newDefaultPerm, bool notify)
        {
            Assert.IsValid(lstCustomPerm);
            Assert.IsValid(newDefaultPerm);
            Assert.IsValid(parentId);

            // Parent's default right, read as a folder with peer Guid.Empty.
            Permission parentPerm = GetPermission(parentId, SEObjectTypes.Folder, Guid.Empty);
            {
                bool otherPerm = false;
                IGroup g = GroupServiceSingleton.Get().LoadGroupById(gid);
                if (notify)
                {
                    // If the current peer moderates the group, only ModePermissionChanged is
                    // raised, whatever the values.
                    if ((g != null) && g.HasModerator && g.GetModerator() != null && g.GetModerator().Id == Data.PeerId)
                    {
                        InformModePermissionChanged(newDefaultPerm.ConcernedObject);
                    }
                    else
                    {
                        // Otherwise the current peer's present right on the object is compared
                        // with its new one: its own custom entry if listed, where the first match
                        // ends the search, or else the new default.
                        Permission p = GetPermission(newDefaultPerm.ConcernedObject, Data.PeerId);
                        foreach (Permission newP in lstCustomPerm)
                        {
                            if (newP.ConcernedPeer == Data.PeerId)
                            {
                                if (newP.Perm != p.Perm)
                                {
                                    InformPermissionChanged(newP.ConcernedObject);
                                }
                                otherPerm = true;
                                break;
                            }
                        }

                        // Only when the current peer has no custom entry does the new default
                        // decide whether it is told.
                        if (!otherPerm)
                        {
                            if (newDefaultPerm.Perm != p.Perm)
                            {
                                InformPermissionChanged(newDefaultPerm.ConcernedObject);
                            }
                        }
                    }
                }
            }

            // Without a parent, the default and every custom entry are written as given.
            if (parentId == Guid.Empty)
            {
                AddOrUpdatePermission(newDefaultPerm);
                saveCustom(newDefaultPerm.Perm, lstCustomPerm);
            }
            else
            {
                // When the new default equals the parent's, the default row is written as -1
                // instead; if -1 is the inherit value, AddOrUpdatePermission skips the insert or
                // deletes an existing row, so the object follows its parent. The custom entries
                // are written either way.
                if (parentPerm.Perm == newDefaultPerm.Perm)
                {
                    AddOrUpdatePermission(new Permission(newDefaultPerm.ConcernedObject, newDefaultPerm.ConcernedPeer, -1));
                }
                else
                {
                    AddOrUpdatePermission(newDefaultPerm);
                }

                saveCustom(newDefaultPerm.Perm, lstCustomPerm);
            }

        }

        /// <summary>
        /// Replaces the saved rights of an existing object. The current peer's right is read before
        /// anything changes, so the notification compare uses the old value; a moderator of the
        /// group gets ModePermissionChanged instead, and nothing is raised unless notify is set.
        /// </summary>
        public static void save(Guid gid, List<Permission> lstCustomPerm, Guid parentId, Permission newDefaultPerm, bool notify)
        {
            Assert.IsValid(lstCustomPerm);
            Assert.IsValid(newDefaultPerm);
            Assert.IsValid(parentId);

            Guid objId = newDefaultPerm.ConcernedObject;
            Permission parentPerm = GetPermission(parentId, SEObjectTypes.Folder, Guid.Empty);
            Permission currentPerm = GetPermission(objId, Data.PeerId);

            bool otherPerm = false;
            IGroup g = GroupServiceSingleton.Get().LoadGroupById(gid);
            if ((g != null) && g.HasModerator && g.GetModerator() != null && g.GetModerator().Id == Data.PeerId)
            {
                if (notify)
                    InformModePermissionChanged(objId);
            }
            else
            {
                if (notify)
                {
                    foreach (Permission newP in lstCustomPerm)
                    {
                        if (newP.ConcernedPeer == Data.PeerId)
                        {
                            if (newP.Perm != currentPerm.Perm)
                            {
                                InformPermissionChanged(objId);
                            }
                            otherPerm = true;
                            break;
                        }
                    }

                    if (!otherPerm)
                    {
                        if (newDefaultPerm.Perm != currentPerm.Perm)
                        {
                            InformPermissionChanged(objId);
                        }
                    }
                }

            }

            bool compare = compareCustomParent(parentId, lstCustomPerm);
            // Default and custom list both match the parent, e.g. parent default 3, new default 3
            // and identical customs: only RemovePermissionAllPeers runs and nothing is rewritten.
            if (newDefaultPerm.Perm == parentPerm.Perm && compare)
            {
                RemovePermissionAllPeers(newDefaultPerm);
            }
            else
            {
                // The same removal runs first, so peers dropped from the list keep no old row;
                // then the default and every custom entry are written, saveCustom forcing all.
                RemovePermissionAllPeers(newDefaultPerm);
                AddOrUpdatePermission(newDefaultPerm);
                saveCustom(newDefaultPerm.Perm, lstCustomPerm);
            }
        }

        public static void SavePermissionSons(IFSObject obj)
        {
            // Acts only on folders; null and any other kind of object do nothing.
            if (obj != null && obj is IFolder)
            {
                SavePermissionSons(obj.Id);
            }
        }

        public static void SavePermissionSons(Guid objId)
        {
            nonRecursivePermManager.SavePermissionSons(objId);
        }

       
        public static void AddOrUpdateDefaultPermission(Guid oid, int permissionValue, bool inherit)
        {
            // The default row uses peer Guid.Empty. A null scalar (no row) leads to an insert with
            // a new Guid key; an existing row is updated only when inherit is false and the value
            // differs, so with inherit true a stored default is kept.
            object permInDB = DbManager.ExecuteScalar(null, sqlselectPermission , DbManager.GetDbParameter("@objID", oid), DbManager.GetDbParameter("@peer", Guid.Empty));
            if (permInDB == null)
            {
                Guid pid = Guid.NewGuid();
                DbManager.ExecuteNonQuery(null, sqlAddPermission, DbManager.GetDbParameter("@peerRight", pid), DbManager.GetDbParameter("@peer", Guid.Empty), DbManager.GetDbParameter("@objID", oid), DbManager.GetDbParameter("@perm", permissionValue));
            }
            else
                if (!inherit && (int)permInDB != permissionValue)
                {
                    DbManager.ExecuteNonQuery(null, sqlUpdatePermission, DbManager.GetDbParameter("@peer", Guid.Empty), DbManager.GetDbParameter("@objID", oid), DbManager.GetDbParameter("@perm", permissionValue));
                }
        }

        /// <summary>
        /// add a permission on the objects for peers
        /// </summary>
        /// <param name="att"> attrib of the permission[target/permission value] </param>
        /// <returns></returns>
        public static void AddOrUpdatePermission(Permission att)
        {
            Assert.IsValid(att, "Permission null");
            // Five outcomes: no row and the inherit value writes nothing; no row otherwise inserts
            // with a new Guid key; the same value writes nothing; a different inherit value
            // deletes the row; any other different value updates it. E.g. a stored 4 replaced by
            // the inherit value removes the row, so the pair then reads as inheriting.
            object permInDB = DbManager.ExecuteScalar(null, sqlselectPermission ,DbManager.GetDbParameter("@objID", att.ConcernedObject), DbManager.GetDbParameter("@peer", att.ConcernedPeer));
            if (permInDB == null)
            {
                if (att.Perm == Permission._INHERIT_RIGHT_FOLDER) return; // no need added -1 permission
                Guid pid = Guid.NewGuid();
                DbManager.ExecuteNonQuery(null, sqlAddPermission, DbManager.GetDbParameter("@peerRight", pid), DbManager.GetDbParameter("@peer", att.ConcernedPeer), DbManager.GetDbParameter("@objID", att.ConcernedObject), DbManager.GetDbParameter("@perm", att.Perm));
            }
            else
                if ((int)permInDB != att.Perm)
                {
                    if (att.Perm == Permission._INHERIT_RIGHT_FOLDER)
                    {
                        DbManager.ExecuteNonQuery(null, sqlRemovePermissionPerm, DbManager.GetDbParameter("@peer", att.ConcernedPeer), DbManager.GetDbParameter("@objID", att.ConcernedObject));
                    }
                    else
                    {
                        DbManager.ExecuteNonQuery(null, sqlUpdatePermission, DbManager.GetDbParameter("@peer", att.ConcernedPeer), DbManager.GetDbParameter("@objID", att.ConcernedObject), DbManager.GetDbParameter("@perm", att.Perm));
                    }

                }
        }

        /// <summary>
        ///  inform others that Permission changed 
        /// </summary>
        /// <param name="obId"></param>
        public static void InformPermissionChanged(Guid obId)
        {
            // The args constructor reloads the current peer (Data.PeerId) and the object from the
            // database before the event is raised.
            PermissionChangedArgs perm = new PermissionChangedArgs(obId, Data.PeerId);
            OnPermissionChanged(perm);
        }

        public static void InformModePermissionChanged(Guid obId)
        {
            PermissionChangedArgs perm = new PermissionChangedArgs(obId, Data.PeerId);
            OnModePermissionChanged(perm);
        }

        public static void RemovePermission(Permission Perm)
        {
            Assert.IsValid(Perm, "Permission null");
            // Deletes the one row for this object and peer; when there is none, nothing changes.
            RemovePermissionLine(Perm.ConcernedObject, Perm.ConcernedPeer);
        }

        public static void RemovePermissionLine(Guid oid, Guid pid)
        {
            DbManager.ExecuteNonQuerySimple(null, sqlRemovePermissionPerm, DbManager.GetDbParameter("@peer", pid), DbManager.GetDbParameter("@objID", oid));
        }


        /// <summary>
        /// remove all permission for all objects through all peers
        /// </summary>
        /// <param name="obj">object</param>
        public static void RemovePermissionAllPeers(IFSObject obj)
        {
            nonRecursivePermManager.RemovePermissionAllPeers(obj);
        }

        public static void RemoveGroupPermission(IDbTransaction tr, Guid gid)
        {
            nonRecursivePermManager.RemoveAllGroupPermission(tr, gid);
        }


        /// <summary>
        /// remove all peer permission to the object
        /// </summary>
        /// <param name="p">Permission thant remove(premission.objectId object where we permission all peers will be removed)</param>
        public static void RemovePermissionAllPeers(Permission p)
        {
            // Both RemovePermissionAllPeers overloads, one taking the object and one the
            // permission, pass straight to the shared manager.
            nonRecursivePermManager.RemovePermissionAllPeers(p);
        }

        /// <summary>
        /// remove a permission for all sons of this object for the given peer
        /// </summary>
        /// <param name="obj">the object</param>
        /// <param name="p">the peer</param>
        public static void RemovePermissionAllSonsOnePeer(IFSObject obj, IPeer p)
        {
            nonRecursivePermManager.RemovePermissionAllSonsOnePeer(obj,p);
        }
        public static void SetPermissionAllSonsOnePeer(Guid oid, Guid pid, int permValue)
        {
            nonRecursivePermManager.SetPermissionAllSonsOnePeer(oid, pid, permValue);
        }

        public static void RemovePermissionAllSonsOnePeer(Guid oid, Guid pid)
        {
            nonRecursivePermManager.RemovePermissionAllSonsOnePeer(oid, pid);
        }

        /// <summary>
        /// remove a peer permission to all children of the object
        /// </summary>
        /// <param name="p">Permission thant remove(premission.objectId object where we permission all peers will be removed)</param>
        public static void RemovePermissionAllSonsOnePeer(Permission p)
        {
            Assert.IsValid(p, "Permission null");
            nonRecursivePermManager.RemovePermissionAllSonsOnePeer(p.ConcernedObject, p.ConcernedPeer);
        }

        /// <summary>
        /// remove all permission of all peers for all children of the object
        /// </summary>
        /// <param name="obj">the object</param>
        public static void RemovePermissionAllSonsAllPeers(IFSObject obj)
        {
            Assert.IsValid(obj, "Permission Obj null");
            nonRecursivePermManager.RemovePermissionAllSonsAllPeers(obj);
        }


        /// <summary>
        /// remove all permission of all peers for all children of the object
        /// </summary>
        /// <param name="objId">the object id</param>
        public static void RemovePermissionAllSonsAllPeers(Guid objId)
        {
            nonRecursivePermManager.RemovePermissionAllSonsAllPeers(objId);
        }

        /// <summary>
        /// remove all premission on all children for all peers
        /// </summary>
        /// <param name="p">remove all premission all Sons all peers for the object(premission.objectId)</param>
        public static void RemovePermissionAllSonsAllPeers(Permission p)
        {
            Assert.IsValid(p, "Permission null");
            nonRecursivePermManager.RemovePermissionAllSonsAllPeers(p);
        }

        /// <summary>
        /// all peers permission for the object
        /// </summary>
        /// <param name="o">document or folder</param>
        public static List<PeerName_Permission> GetPermissionGroup(IFSObject o)
        {
            Assert.IsValid(o, "Document or folder null");


            return GetPermissionGroup(o.Id);
        }


        public static List<PeerName_Permission> GetPermissionGroup(Guid oid)
        {
            List<PeerName_Permission> lstPairPeerPerm = nonRecursivePermManager.GetPermissionGroup(oid);
            return lstPairPeerPerm;
        }


        public static Dictionary<Guid, PeerName_Permission> GetCustomPermPeers(Guid oid, SEObjectTypes oType)
        {
            Dictionary<Guid, PeerName_Permission> dicPeers = nonRecursivePermManager.GetCustomPermPeers(oid, oType);
            return dicPeers;
        }

        /// <summary>The custom permissions of the object, by peer (GetCustomPermPeers without the names).</summary>
        public static Dictionary<Guid, Permission> GetCustomPeersPermission(Guid oid, SEObjectTypes oType)
        {
            // A null result passes through as null; otherwise each peer id keeps only its
            // Permission, copied into a new dictionary.
            Dictionary<Guid, PeerName_Permission> dicPeers = GetCustomPermPeers(oid, oType);
            if (dicPeers == null)
                return null;
            Dictionary<Guid, Permission> perms = new Dictionary<Guid, Permission>();
            foreach (KeyValuePair<Guid, PeerName_Permission> p in dicPeers)
                perms.Add(p.Key, p.Value.Perm);
            return perms;
        }

        public static List<PeerName_Permission> GetDefaultPermPeersGroup(Guid oid)
        {
            List<PeerName_Permission> lstPairPeerPerm = nonRecursivePermManager.GetDefaultPermPeersGroup(oid);
            return lstPairPeerPerm;
        }

        public static bool FindInPeerRightTable(Guid obj, Guid peer, out int permValue)
        {
            // False with permValue 0 when the pair has no row; otherwise true with the stored
            // value, which may itself be the inherit value.
            object val = DbManager.ExecuteScalar(null, sqlselectPermission, DbManager.GetDbParameter("@peer", peer), DbManager.GetDbParameter("@objID", obj));
            if (val == null || val is DBNull)
            {
                permValue = 0;
                return false;
            }
            permValue = (int)val;
            return true;
        }

        /// <summary>
        /// get the peer permission for the object
        /// </summary>
        /// <param name="o">the folder document </param>
        /// <param name="p"> the peer</param>
        /// <returns></returns>
        public static Permission GetPermission(IFSObject o, IPeer p)
        {
            Guid g;
            // A null peer becomes Guid.Empty, the peer of the default row, so the object's default
            // right is asked for.
            if (p != null) g = p.Id;
            else g = Guid.Empty;
            return GetPermission(o, g);
        }

        public static Permission GetPermission(IFSObject o, Guid pid)
        {
            Assert.IsValid(o, "FSObject_null");
            // Documents use the Document type, folders and groups both use the Folder type, and
            // any other object throws NotSupportedException.
            if (o is IDocument) return GetPermission(o.Id, SEObjectTypes.Document, pid) ;
            else if (o is IFolder || o is IGroup) return GetPermission(o.Id, SEObjectTypes.Folder, pid);
            else throw new NotSupportedException();
        }

        /// <summary>
        /// get the permission for the object for the peer
        /// </summary>
        public static Permission GetPermission(Guid obj, Guid peer)
        {
            Permission p = nonRecursivePermManager.GetPermission(obj, peer);

            return p;

        }

        public static Permission GetPermission(Guid obj, SEObjectTypes oType, Guid peer)
        {
            return nonRecursivePermManager.GetPermission(obj, oType, peer); 
        }
    }
}
