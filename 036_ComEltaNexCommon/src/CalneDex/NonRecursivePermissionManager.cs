using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;

using Com.EltaNex.Common.Db.Access;
using DbDataReader = Com.EltaNex.Common.Db.Access.DbDataReader;
using SEInterfaces;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex.Permissions;

namespace Com.EltaNex.Common.CalneDex
{
    /// <summary>
    /// Permission manager that stores one row per peer and object in t_peer_right. A row with peer
    /// Guid.Empty holds the object's default right, and a permission of
    /// Permission._INHERIT_RIGHT_FOLDER (-1) means the value is taken from the parent folder.
    /// </summary>
    class NonRecursivePermissionManager : IPermissionManager
    {
        private readonly string sqlRemovePermissionAllPeers =
            "delete from t_peer_right where fk_DocOrFold_id = @objID ";

        private readonly string sqlRemoveGroupPermission =
            " delete from t_peer_right where fk_DocOrFold_id in (" +
            "   select pk_document_id" +
            "   from t_document " +
            "   where  t_document.fk_group_id = @gid0 " +
            "   union all " +
            "   select pk_folder_id " +
            "   from t_folder " +
            "   where  t_folder.fk_group_id = @gid1)";

        //Obtenir la liste des dossiers fils d'un dossier dont le dossier pere n'a
        //pas de droit sur peer (mais peut avoir un dossier fille avec des droits)
        private readonly string sqlSavePermissionSons =
            "Select pk_folder_id " +
            " from t_folder " +
            " where fk_parent_id=@oid " +
            " and not exists" +
            " (select 1 " +
            " from t_peer_right pr " +
            " where pr.fk_DocOrFold_id = t_folder.pk_folder_id)";

        /// <summary>
        /// "order by fk_peer_id desc" is what lets the caller read only the first row. That row is
        /// the peer-specific right when one exists, with the Guid.Empty default row after it, and
        /// it still returns one row with a null permission when no right exists, because the join
        /// is a left outer join.
        /// </summary>
        private readonly string sqlGetPermissionFolder =
            " select pk_folder_id as id, fk_parent_id parent_id, t_folder.name, permission, fk_peer_id " +
            " from t_folder " +
            " left outer join t_peer_right pr " +
            " on pr.fk_DocOrFold_id = pk_folder_id " +
            " and pr.fk_peer_id " +
            " in (@pid, '00000000-0000-0000-0000-000000000000') " +
            " where pk_folder_id = @oid " +
            " order by fk_peer_id desc";

        private readonly string sqlGetPermissionDoc =
            " select pk_document_id, fk_folder_id, t_document.name, permission, fk_peer_id" + 
            " from t_document " +
            " left outer join t_peer_right pr " +
            " on pr.fk_DocOrFold_id = pk_document_id " +
            " and pr.fk_peer_id" +
            " in (@pid, '00000000-0000-0000-0000-000000000000') " +
            " where pk_document_id = @oid" +
            " order by fk_peer_id desc";

        /// <summary>
        /// The 'Docume' and 'Folder' literals are read back as a string in column 5. An id matches
        /// either the folder branch or the document branch, so this returns the rows of whichever
        /// table holds the object.
        /// </summary>
        private readonly string sqlGetPermission =
            " select pk_folder_id as id, fk_parent_id parent_id, t_folder.name, permission, fk_peer_id, 'Folder' type " +
            " from t_folder " +
            " left outer join t_peer_right pr " +
            " on pr.fk_DocOrFold_id = pk_folder_id " +
            " and pr.fk_peer_id " +
            " in (@pid0, '00000000-0000-0000-0000-000000000000') " +
            " where pk_folder_id = @oid0 " +
            " union all " +
            " select pk_document_id, fk_folder_id, t_document.name, permission, fk_peer_id, 'Docume' type " +
            " from t_document " +
            " left outer join t_peer_right pr " +
            " on pr.fk_DocOrFold_id = pk_document_id " +
            " and pr.fk_peer_id" +
            " in (@pid1, '00000000-0000-0000-0000-000000000000') " +
            " where pk_document_id = @oid1" +
            " order by fk_peer_id desc";

        /// <summary>
        /// Lists only peers still active in the object's group (not revoked, not left). The union
        /// covers an object id that may be a folder or a document.
        /// </summary>
        private readonly string sqlGetPermissionGroup =
            " select fk_peer_id, t_peer.name " +
            " from t_peer2group " +
            "        join t_peer on t_peer.pk_peer_id = t_peer2group.fk_peer_id " +
            "                    and t_peer2group.revoked = 0 and t_peer2group.leaved=0 " +
            " where fk_group_id in " +
            "        ( " +
            "            select f.fk_group_id from t_folder f where f.pk_folder_id = @oid0 " +
            "            union all " +
            "            select d.fk_group_id from t_document d where d.pk_document_id = @oid1 " +
            "        )";

        /// <summary>
        /// This instance field is overwritten by GetChildrenNoRightId before every use, so its
        /// initial text is never executed by the code shown.
        /// </summary>
        private string sqlGetChildrenNoRightId =
            " select f.pk_folder_id, f.fk_parent_id, pr.permission, 'Folder' as t, pr.fk_peer_id " +
            " from t_folder f " +
            " left outer join " +
            " t_peer_right pr " +
			"				on (pr.fk_DocOrFold_id = f.pk_folder_id " +
            "                   and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000000', @peerId)) " +
            " where f.fk_parent_id = @parentId union all " +
            " select d.pk_document_id, d.fk_folder_id, pr.permission, 'Docume' as t, pr.fk_peer_id " +
            " from t_document d " +
            " left outer join " +
            " t_peer_right pr " +
            "            on (pr.fk_DocOrFold_id = d.pk_document_id " +
            "                and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000000', @peerId)) " +
            " where d.fk_folder_id = @parentId " +
            " order by fk_peer_id desc";

        /// <summary>
        /// Like sqlGetChildrenNoRightId, this field is reassigned by GetChildrenRightId before each
        /// query runs.
        /// </summary>
        private string sqlGetChildrenRightId =
            " select f.pk_folder_id, f.fk_parent_id, pr.permission, 'Folder' as t " +
            " from t_folder f " +
            " left outer join " +
            " t_peer_right pr " +
			"				on (pr.fk_DocOrFold_id = f.pk_folder_id " +
            "                   and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000001', @peerId)) " +
            " where f.fk_parent_id = @parentId " +
            " union all " +
            " select d.pk_document_id, d.fk_folder_id, pr.permission, 'Docume' as t " +
            " from t_document d " +
            " left outer join " +
            " t_peer_right pr " +
            "            on (pr.fk_DocOrFold_id = d.pk_document_id " +
            "                and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000001', @peerId)) " +
            " where d.fk_folder_id = @parentId ";

        /// <summary>
        /// The insert is positional, so the column order of t_peer_right must be id, peer, object,
        /// permission.
        /// </summary>
        private static readonly string INSERT_RIGHT = "INSERT INTO t_peer_right VALUES(newId(), @pid, @oid, @permission)";
        /// <summary>
        /// Returns both sub-folders and documents of a folder. Each id is used twice because each
        /// branch needs its own parameter.
        /// </summary>
        private static readonly string FIND_CHILD =
            "SELECT pk_folder_id id FROM t_folder " +
            "WHERE fk_parent_id=@objID0 " +
            "UNION ALL " +
            "SELECT pk_document_id id FROM t_document " +
            "WHERE fk_folder_id=@objID1 ";
        private static readonly string DEL_PEER_RIGHT = "DELETE FROM t_peer_right WHERE fk_DocOrFold_id=@oid AND fk_peer_id=@pid";
        private static readonly string DEL_RIGHT = "DELETE FROM t_peer_right WHERE fk_DocOrFold_id=@oid";

        /// <summary>
        /// Returns every explicit non-default peer right on the folder. When there is none, the
        /// left join yields one row with null permission and peer, which GetCustomPermPeers takes
        /// as "inherit from parent".
        /// </summary>
        private static readonly string GET_CUSTOM_PERM_PEERS_FOLDER =
                "SELECT pk_folder_id, fk_parent_id , t_peer_right.permission, fk_peer_id " +
                "FROM t_folder  left outer join t_peer_right  on t_peer_right.fk_DocOrFold_id = t_folder.pk_folder_id  " +
                "and t_peer_right.fk_peer_id != '00000000-0000-0000-0000-000000000000' where pk_folder_id = @oid";

        private static readonly string GET_CUSTOM_PERM_PEERS_DOC =
                "SELECT pk_document_id, fk_folder_id , t_peer_right.permission, fk_peer_id " +
                " from t_document  left outer join t_peer_right  on t_peer_right.fk_DocOrFold_id = t_document.pk_document_id  " +
                "and t_peer_right.fk_peer_id != '00000000-0000-0000-0000-000000000000' where pk_document_id = @oid";
        /// <summary>
        /// Chercher les droit des tout les fils d'un dossier
        /// </summary>
        private static readonly string RECURSIVE_GET_CHILD_RIGHT =
         " select f.pk_folder_id, f.fk_parent_id, pr.permission, 'Folder' as t, pr.fk_peer_id, name " +
         " from t_folder f " +
         " left outer join " +
         " t_peer_right pr " +
			"				on (pr.fk_DocOrFold_id = f.pk_folder_id " +
         "                   and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000000', @peerId0)) " +
         " where f.fk_parent_id = @parentId0 union all " +
         " select d.pk_document_id, d.fk_folder_id, pr.permission, 'Docume' as t, pr.fk_peer_id, name " +
         " from t_document d " +
         " left outer join " +
         " t_peer_right pr " +
         "            on (pr.fk_DocOrFold_id = d.pk_document_id " +
         "                and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000000', @peerId1)) " +
         " where d.fk_folder_id = @parentId1 " +
         " order by fk_peer_id desc";

        /// <summary>
        /// Unlike RECURSIVE_GET_CHILD_RIGHT, this selects the object itself (by its own id, folder
        /// or document), not its children. It is the starting row of a traversal.
        /// </summary>
        private static readonly string GET_CHILD_RIGHT =
         " select f.pk_folder_id, f.fk_parent_id, pr.permission, 'Folder' as t, pr.fk_peer_id,  name " +
         " from t_folder f " +
         " left outer join " +
         " t_peer_right pr " +
			"				on (pr.fk_DocOrFold_id = f.pk_folder_id " +
         "                   and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000000', @peerId0)) " +
         " where f.pk_folder_id = @parentId0 union all " +
         " select d.pk_document_id, d.fk_folder_id, pr.permission, 'Docume' as t, pr.fk_peer_id, name " +
         " from t_document d " +
         " left outer join " +
         " t_peer_right pr " +
         "            on (pr.fk_DocOrFold_id = d.pk_document_id " +
         "                and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000000', @peerId1)) " +
         " where d.pk_document_id = @parentId1 " +
         " order by fk_peer_id desc";

        private static readonly string GET_CHILDREN_RIGHT_ID =
            " select f.pk_folder_id, f.fk_parent_id, pr.permission, 'Folder' as t, pr.fk_peer_id " +
            " from t_folder f " +
            " left outer join " +
            " t_peer_right pr " +
			"				on (pr.fk_DocOrFold_id = f.pk_folder_id " +
            "                   and pr.fk_peer_id in ('00000000-0000-0000-0000-000000000000', @peerId0)) " +
            " where f.pk_folder_id = @parentId0 order by fk_peer_id desc";

        /// <summary>
        /// Copy the rights of a father to its sub folders that have no right yet
        /// </summary>
        public void SavePermissionSons(Guid objId)
        {
            // The effective rights are computed before any child row is inserted, so children get
            // the parent's values as they were on entry.
            List<PeerName_Permission> lstPerm = GetPermissionGroup(objId);
            // GetDefaultPermission reads the Guid.Empty peer, so this is the inherited default
            // right of objId.
            int defPerm = GetDefaultPermission(objId);
            List<Guid> lstFils = new List<Guid>(); //liste des dossiers pour qui on va ajouter les droits
            // Only direct sub-folders with no right row at all are selected, so folders that
            // already have any right are left as they are. Documents are not touched.
            using (DbDataReader r = DbManager.ExecuteReader(null, sqlSavePermissionSons, DbManager.GetDbParameter("@oid", objId)))
            {
                while (r.Read())
                {
                    lstFils.Add(r.GetGuid(0));// l'id du dossier fils
                }
            }
            //pour chaque fils on ajout pour Peer.Empty la même valeur qui celle du père
            //et aussi les droits sur tous les pairs la valeur exécptionelle
            for (int i = 0; i < lstFils.Count; i++)
            {
                // Each child gets a default row first. Peer rows are added only where they differ
                // from that default, so a peer equal to the default keeps following it.
                DbManager.ExecuteNonQuerySimple(null, INSERT_RIGHT, DbManager.GetDbParameter("@pid", Guid.Empty), DbManager.GetDbParameter("@oid", lstFils[i]), DbManager.GetDbParameter("@permission", defPerm));
                foreach (PeerName_Permission item in lstPerm)
                {
                    if (item.Perm.Perm != defPerm)
                        DbManager.ExecuteNonQuerySimple(null, INSERT_RIGHT, DbManager.GetDbParameter("@pid", item.Perm.ConcernedPeer), DbManager.GetDbParameter("@oid", lstFils[i]), DbManager.GetDbParameter("@permission", item.Perm.Perm));
                }
            }

        }

        public void RemovePermissionAllPeers(IFSObject obj)
        {
            Com.EltaNex.Common.ToolBox.Assert.IsValid(obj, "Permission Obj null");
            RemovePermissionAllPeers(obj.Id);
        }

        public void RemoveAllGroupPermission(IDbTransaction tr, Guid groupId)
        {
            // One group id is bound to both parameters because each branch of the union needs its
            // own name.
            DbManager.ExecuteNonQuerySimple(tr, sqlRemoveGroupPermission,
                DbManager.GetDbParameter("@gid0", groupId),
                DbManager.GetDbParameter("@gid1", groupId));
        }

        /// <summary>
        /// suppression de l'attribution des droits à tous les pairs sur un objet
        /// </summary>
        /// <param name="objId"></param>
        private void RemovePermissionAllPeers(Guid objId)
        {
            DbManager.ExecuteNonQuerySimple(null, sqlRemovePermissionAllPeers,
                DbManager.GetDbParameter("@objID", objId));
        }

        /// <summary>
        /// suppression de l'attribution des droits à tous les pairs sur un objet
        /// </summary>
        /// <param name="p">Objet pour la suppression</param>
        public void RemovePermissionAllPeers(Permission p)
        {
            Com.EltaNex.Common.ToolBox.Assert.IsValid(p, "Permission null");
            RemovePermissionAllPeers(p.ConcernedObject);
        }

        /// <summary>
        /// Supprimer les permissions de tous les fichiers et dossiers fils d un objet 
        /// de tous les pairs
        /// </summary>
        /// <param name="obj">Objet pere</param>
        public void RemovePermissionAllSonsAllPeers(IFSObject obj)
        {
            // Guid.Empty selects the delete-all-peers query in RemovePermissionAllSonsOnePeer. It
            // does not mean "the default peer only".
            RemovePermissionAllSonsOnePeer(obj.Id, Guid.Empty);

        }

        /// <summary>
        /// Supprimer les permissions de tous les fichiers et dossiers fils d un objet 
        /// de tous les pairs
        /// </summary>
        /// <param name="objID">Objet pere</param>
        public void RemovePermissionAllSonsAllPeers(Guid objID)
        {
            RemovePermissionAllSonsOnePeer(objID, Guid.Empty);
        }

        /// <summary>
        /// Remove the permissions for all the sons
        /// </summary>
        public void RemovePermissionAllSonsAllPeers(Permission p)
        {
            RemovePermissionAllSonsOnePeer(p.ConcernedObject, Guid.Empty);
        }

        /// <summary>
        /// Resolves a right by walking up folder parents until it finds an explicit non-inherit
        /// value. When there is no object, or no row is found, it uses the system default stored
        /// for object and peer Guid.Empty, or 0 if even that is absent.
        /// </summary>
        void GetPermission(Guid obj, SEObjectTypes oType, Guid peer, out int perm)
        {
            //Si on passe qui on passe pas dossier ou document
            if ((obj == Guid.Empty && peer == Guid.Empty) ||
                (obj == Guid.Empty && peer != Guid.Empty))
            {
                // An empty obj always ends here whatever the peer. The two conditions together
                // reduce to obj == Guid.Empty.
                if (!PermissionManager.FindInPeerRightTable(Guid.Empty, Guid.Empty, out perm))
                    perm = 0;
                return;
            }

            Guid parentRight;
            String sql;
            if (oType == SEObjectTypes.Document)
                sql = sqlGetPermissionDoc;
            else if (oType == SEObjectTypes.Folder)
                sql = sqlGetPermissionFolder;
            else
                throw new NotSupportedException();

            using (DbDataReader dr = DbManager.ExecuteReader(null, sql,
                                            DbManager.GetDbParameter("@pid", peer),
                                            DbManager.GetDbParameter("@oid", obj)))
            {
                //c'est possible que ces valeur ne soient pas commit dans la base
                if (!dr.Read())
                {
                    // This Dispose comes before the lookup so that the open reader is closed
                    // before PermissionManager runs its own query. The using block disposes it
                    // again, which is harmless.
                    dr.Dispose();
                    if (!PermissionManager.FindInPeerRightTable(Guid.Empty, Guid.Empty, out perm))
                        perm = 0;
                    return;
                }

                //pas de document dans ce dossier
                if (!dr.IsDBNull(3))
                {
                    // The first row is enough because of the ordering in the query. For example,
                    // rows (peer X: 3) and (Empty: 1) give 3 for peer X.
                    int tmpPerm = dr.GetInt32(3);

                    //si la valeur capturée n'est pas la valeur héritée _INHERIT_RIGHT_FOLDER (-1)
                    //la capture a reussi
                    if (tmpPerm != Permission._INHERIT_RIGHT_FOLDER)
                    {
                        perm = tmpPerm;
                        return;
                    }
                }

                /* On prend le parent pour aller chercher le droit du parent */
                parentRight = dr.GetGuid(1);
            }

            //Si on passe par aucun de cas avant pour obtenir le droit
            //cela peut arriver seulement avec les dosier 
            //donc on va penser comment on arrive ici - soit capturer le document qui son parent
            // est le document racine (si on est capture - et qui on a pas encore le parentRight,
            //soit aucune valeur pour la capture et on avait le droit d'un folder
            if (parentRight == Guid.Empty)
            {
                //si le droit pour ce pair est défini sur le dossier cela veut que ce dossier 
                //doit etre le 
                if (!PermissionManager.FindInPeerRightTable(obj, Guid.Empty, out perm))
                {
                    //S'il n y a pas de droit positif ou negatif le dossier a la valeur par 
                    //defaut on regarde si il en y a une valeur du droit par defaut du systeme
                    if (!PermissionManager.FindInPeerRightTable(Guid.Empty, Guid.Empty, out perm))
                        perm = 0;                        
                    else if (oType == SEObjectTypes.Folder)
                    {
                        //le dossier racine le donner le droit de la table Default 
                        AddDefaultRight(obj, Permission._INHERIT_RIGHT_FOLDER);
                    }                
                
                }
                //OK - le dossier dispose de droit positif ou negatif pour ce pair
                //dejà capturé ici - il n y a plus le cas - where if (parentRight == Guid.Empty)
            }
            //on continue la recherche on va chercher le droit du pere
            else
            {
                // Parents are always folders, so the recursion uses the typed variant. Its depth
                // equals the folder depth.
                GetPermission(parentRight, SEObjectTypes.Folder, peer, out perm);
            }
        }



        /// <summary>
        /// Same resolution as the typed overload, but the object type comes from the union query
        /// instead of the caller. Unknown ids fall back to the system default rather than throwing.
        /// </summary>
        void GetPermission(Guid obj, Guid peer, out int perm)
        {
            //Si on passe qui on passe pas dossier ou document
            if ((obj == Guid.Empty && peer == Guid.Empty) ||
                (obj == Guid.Empty && peer != Guid.Empty))
            {
                if (!PermissionManager.FindInPeerRightTable(Guid.Empty, Guid.Empty, out perm))
                    perm = 0;
                return;
            }
            Guid parentRight;
            String oType;

            using (DbDataReader dr = DbManager.ExecuteReader(null, sqlGetPermission,
                                            DbManager.GetDbParameter("@pid0", peer),
                                            DbManager.GetDbParameter("@oid0", obj),
                                            DbManager.GetDbParameter("@pid1", peer),
                                            DbManager.GetDbParameter("@oid1", obj)))
            {
                //c'est possible que ces valeur ne soient pas commit dans la base
                if (!dr.Read())
                {
                    dr.Dispose();
                    if (!PermissionManager.FindInPeerRightTable(Guid.Empty, Guid.Empty, out perm))
                        perm = 0;
                    return;
                }

                //pas de document dans ce dossier
                if (!dr.IsDBNull(3))
                {
                    int tmpPerm = dr.GetInt32(3);

                    //si la valeur capturée n'est pas la valeur héritée _INHERIT_RIGHT_FOLDER (-1)
                    //la capture a reussi
                    if (tmpPerm != Permission._INHERIT_RIGHT_FOLDER)
                    {
                        perm = tmpPerm;
                        return;
                    }
                }

                /* On prend le parent pour aller chercher le droit du parent */
                parentRight = dr.GetGuid(1);
                // Holds "Folder" or "Docume" (the literal is truncated to 6 characters). Compare
                // it with these exact strings and not with an enum name.
                oType = dr.GetString(5);
            }

            //Si on passe par aucun de cas avant pour obtenir le droit
            //cela peut arriver seulement avec les dosier 
            //donc on va penser comment on arrive ici - soit capturer le document qui son parent
            // est le document racine (si on est capture - et qui on a pas encore le parentRight,
            //soit aucune valeur pour la capture et on avait le droit d'un folder
            if (parentRight == Guid.Empty)
            {
                //si le droit pour ce pair est défini sur le dossier cela veut que ce dossier 
                //doit etre le 
                if (!PermissionManager.FindInPeerRightTable(obj, Guid.Empty, out perm))
                {
                    //S'il n y a pas de droit positif ou negatif le dossier a la valeur par 
                    //defaut on regarde si il en y a une valeur du droit par defaut du systeme
                    if (!PermissionManager.FindInPeerRightTable(Guid.Empty, Guid.Empty, out perm))
                        perm = 0;                        
                    else if (oType == "Folder")
                    {
                        //le dossier racine le donner le droit de la table Default 
                        AddDefaultRight(obj, Permission._INHERIT_RIGHT_FOLDER);
                    }                
                
                }
                //OK - le dossier dispose de droit positif ou negatif pour ce pair
                //dejà capturé ici - il n y a plus le cas - where if (parentRight == Guid.Empty)
            }
            //on continue la recherche on va chercher le droit du pere
            else
            {
                GetPermission(parentRight, SEObjectTypes.Folder, peer, out perm);
            }
        }

        /// <summary>
        /// Ajout d'un droit par defaut (table T_Perm_Default)
        /// Ajouter le droit par defaut pour un dossier ou s'il n'en y a pas
        /// le droit par défaut générique
        /// </summary>
        /// <param name="oid">Id d'objet</param>
        void AddDefaultRight(Guid oid, int perm)
        {
            // The peer is Guid.Empty, so this inserts the object's default row. Nothing removes an
            // existing row first, so a repeated call adds a duplicate.
            List<IDbDataParameter> param = new List<IDbDataParameter>();

            param.Add(DbManager.GetDbParameter("@pid", Guid.Empty));
            param.Add(DbManager.GetDbParameter("@oid", oid));
            param.Add(DbManager.GetDbParameter("@permission", perm));
            DbManager.ExecuteNonQuerySimple(null, INSERT_RIGHT, param.ToArray());
        }

        /// <summary>
        /// Obtenir les droits sur un document ou un dossier
        /// </summary>
        /// <param name="obj">Id du dossier ou du document</param>
        /// <param name="peer">Id de la machine ou Empty si ne pas specifier</param>
        /// <returns></returns>
        public Permission GetPermission(Guid obj, Guid peer)
        {
            int perm;
            // A peer of Guid.Empty yields the default right of the object.
            GetPermission(obj, peer, out perm);
            return new Permission(obj, peer, perm);
        }

        public Permission GetPermission(Guid obj, SEObjectTypes oType, Guid peer)
        {
            int perm;
            GetPermission(obj, oType, peer, out perm);
            return new Permission(obj, peer, perm);
        }

        /// <summary>
        /// suppression de l'attribution des droits sur un objet à tous ses fisl et 
        /// sur obj
        /// </summary>
        /// <param name="obj">l'objet</param>
        /// <param name="p">pair concerné</param>
        public void RemovePermissionAllSonsOnePeer(IFSObject obj, IPeer p)
        {
            Com.EltaNex.Common.ToolBox.Assert.IsValid(obj, "Permission Obj null");
            Com.EltaNex.Common.ToolBox.Assert.IsValid(p, "Permission peer null");
            RemovePermissionAllSonsOnePeer(obj.Id, p.Id);

        }

        /// <summary>
        /// Supprimer les permissions de tous les fils d'un objet sur un particulier peer
        /// </summary>
        /// <param name="objectId">id d'objet</param>
        /// <param name="peerId">id de peer</param>
        public void RemovePermissionAllSonsOnePeer(Guid objectId, Guid peerId)
        {

            //soit on efface les droits d'un pair précis soit de tous les pairs
            List<IDbDataParameter> param = new List<IDbDataParameter>();
            // The current object is cleared before its children are listed, so the object itself
            // is included in the removal.
            param.Add(DbManager.GetDbParameter("@oid", objectId));
            String query;
            if (peerId != Guid.Empty)
            {

                param.Add(DbManager.GetDbParameter("@pid", peerId));
                query = DEL_PEER_RIGHT;

            }
            else
            {
                query = DEL_RIGHT;
            }
            // This delete and the recursive ones each run outside any transaction, so a failure
            // partway leaves the upper levels already cleared.
            DbManager.ExecuteNonQuerySimple(null, query, param.ToArray());

            List<Guid> lstFils = new List<Guid>();

            using (DbDataReader r = DbManager.ExecuteReader(null,
                            FIND_CHILD,
                            DbManager.GetDbParameter("@objID0", objectId),
                            DbManager.GetDbParameter("@objID1", objectId)))
            {
                // The child ids are collected and the reader is closed before recursing, so only
                // one reader is open at a time on the connection.
                while (r.Read())
                    lstFils.Add(r.GetGuid(0));
            }
            foreach (Guid item in lstFils)
            {
                // Recursion is by folder depth. A document id has no children, so FIND_CHILD
                // returns nothing and the recursion stops there.
                RemovePermissionAllSonsOnePeer(item, peerId);
            }
        }

        /// <summary>
        /// Obtenir les valeurs des droits pour un dossier
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public List<PeerName_Permission> GetPermissionGroup(Guid oid)
        {
            // Ids and names are buffered first because GetPermission opens its own readers, and
            // that must not happen while r1 is still open.
            List<Guid> pid = new List<Guid>();
            List<string> pname = new List<string>();
            List<PeerName_Permission> n = new List<PeerName_Permission>();

            using (DbDataReader r1 = DbManager.ExecuteReader(null, sqlGetPermissionGroup,
                DbManager.GetDbParameter("@oid0", oid),
                DbManager.GetDbParameter("@oid1", oid)))
            {

                while (r1.Read())
                {
                    pid.Add(r1.GetGuid(0));
                    pname.Add(r1.GetString(1));
                }
            }

            //récupérer le droit
            for (int i = 0; i < pid.Count; i++)
            {
                int perm;
                PeerName_Permission p = new PeerName_Permission();
                // Each peer costs a walk up the parents, so the work grows with peer count times
                // folder depth.
                GetPermission(oid, pid[i], out perm);
                p.Perm = new Permission(oid, pid[i], perm);
                p.Name = pname[i];   // Name peer is get from T_Peer Table            
                n.Add(p);
            }
            return n;
        }

        /// <summary>
        /// Obtenir les droits par defaut - ce droit peut etre soit celui d'un dossier
        /// soit celui qui est definit pour tout les dossiers dans la Table : t_peer_right
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public List<PeerName_Permission> GetDefaultPermPeersGroup(Guid oid)
        {
            List<PeerName_Permission> l = new List<PeerName_Permission>();
            //recuperer la valeur du droit sur ce dossier
            int defPerm = GetDefaultPermission(oid);

            List<PeerName_Permission> lPeerPerm = GetPermissionGroup(oid);

            foreach (PeerName_Permission item in lPeerPerm)
            {
                // This keeps only peers whose effective right equals the default exactly, compared
                // as the whole integer and not bit by bit.
                if (item.Perm.Perm == defPerm) l.Add(item);
            }
            return l;
        }

        public Dictionary<Guid, string> GetChildrenNoRightId(Guid parentId, Guid peerId, RightEnum r)
        {
            Dictionary<Guid, string> tmpList = new Dictionary<Guid, string>();
            int perm;
            // The result perm is never used. The call runs only for its side effects, such as
            // inserting a root inherit row.
            GetPermission(parentId, peerId, out perm);
            // Passing false starts with GET_CHILD_RIGHT, which reads parentId itself and not its
            // children.
            GetChildrenNoRightId(false, parentId, peerId, r, ref tmpList);
            return tmpList;
        }




        public void SetPermissionAllSonsOnePeer(Guid oid, Guid pid, int permValue)
        {

            // Delete then insert keeps one row per peer and object. The same is applied down the
            // whole subtree, for folders and documents alike.
            DbManager.ExecuteNonQuerySimple(null, DEL_PEER_RIGHT,
                 new IDbDataParameter[] {
               DbManager.GetDbParameter("@oid", oid),
               DbManager.GetDbParameter("@pid",pid)});

            //Set new rights for all
            DbManager.ExecuteNonQuerySimple(null, INSERT_RIGHT,
                 DbManager.GetDbParameter("@pid", pid),
                 DbManager.GetDbParameter("@oid", oid),
                 DbManager.GetDbParameter("@permission", permValue));


            List<Guid> lstFils = new List<Guid>();

            using (DbDataReader r = DbManager.ExecuteReader(null,
                        FIND_CHILD,
                        DbManager.GetDbParameter("@objID0", oid),
                        DbManager.GetDbParameter("@objID1", oid)))
            {
                while (r.Read())
                    lstFils.Add(r.GetGuid(0));
            }

            foreach (Guid item in lstFils)
            {
                SetPermissionAllSonsOnePeer(item, pid, permValue);
            }


        }


        /// <summary>
        /// Get list of all peer ids and names and their right for the object
        /// </summary>
        /// <param name="oid">id of the object</param>
        /// <param name="oType"></param>
        /// <returns>List of peer names and permission</returns>
        public Dictionary<Guid, PeerName_Permission> GetCustomPermPeers(Guid oid, SEObjectTypes oType)
        {
            Dictionary<Guid, PeerName_Permission> tmpList = new Dictionary<Guid, PeerName_Permission>();
            String sql;
            if (oType == SEObjectTypes.Folder)
                sql = GET_CUSTOM_PERM_PEERS_FOLDER;
            else if (oType == SEObjectTypes.Document)
                sql = GET_CUSTOM_PERM_PEERS_DOC;
            else
                throw new NotSupportedException();

            using (DbDataReader r = DbManager.ExecuteReader(null, sql, DbManager.GetDbParameter("@oid", oid)))
            {
                while (r.Read())
                {
                    //Si pk_folder_id est NULL cela veut dire qu'on doit regarde vers le haut.
                    //mais on va recopier toute les valeurs des droits de lui.
                    //on recopie aussi le droit de type _INHERIT_RIGHT_FOLDER
                    //pour le document
                    if (r.IsDBNull(2))
                    {
                        tmpList.Clear();

                        Guid pfid = r.GetGuid(1);
                        // The reader is disposed before recursing. After this the loop must not
                        // continue, which is why the method returns straight away.
                        r.Dispose();

                        // The parent column is read as a Guid. A root with no custom rights has an
                        // empty parent there, and in that case the recursion goes on with
                        // Guid.Empty.
                        Dictionary<Guid, PeerName_Permission> tmpListFolder = GetCustomPermPeers(pfid, SEObjectTypes.Folder);

                        foreach (KeyValuePair<Guid, PeerName_Permission> p in tmpListFolder)
                        {
                            if (!tmpList.ContainsKey(p.Key))
                                tmpList.Add(p.Key, p.Value);
                        }
                        return tmpList;
                    }



                    Guid key = r.GetGuid(3);                
                    IPeer p1;
                    if (!tmpList.ContainsKey(key))
                    {
                        PeerName_Permission pName_P = new PeerName_Permission();
                        // Loads each peer once per object, for its display name. The permission is
                        // attached to oid even when the row came from this object.
                        p1 = Peer.m_manager.LoadPeerById(key);
                        pName_P.Perm = new Permission(oid, key, r.GetInt32(2));
                        pName_P.Name = p1.Name;
                        tmpList.Add(key, pName_P);
                    }
                }
            }
            return tmpList;
        }



        /// <summary>
        /// Get the id and type of the children of the listed folders that have the required right for this peer.
        /// </summary>
        /// <param name="peerId"></param> the id of this peer.
        /// <param name="r"></param> The required right.
        /// <param name="lstFid"></param> ref Dictionary that contain the list.
        public void GetChildrenRightId(Guid peerId, RightEnum r,
            ref Dictionary<Guid, Pair<String, Guid>> lstFid)
        {
            List<Guid> folderIds = new List<Guid>();
            // The folder keys are copied first because the recursive calls add entries to lstFid,
            // which would break enumeration of its keys.
            foreach(Guid key in lstFid.Keys)
            {
                if(lstFid[key].First == "Folder")
                {
                    folderIds.Add(key);
                }
            }
            foreach(Guid id in folderIds) 
            {
                GetChildrenRightId(false, id, peerId, r, ref lstFid);
            }
        }

        /// <summary>
        /// Get the id and type of the objects that have the required right for this peer.
        /// </summary>
        /// <param name="parentId"></param> The id of the parent folder.
        /// <param name="peerId"></param> the id of this peer.
        /// <param name="r"></param> The required right.
        /// <param name="lstFid"></param> ref Dictionary that contain the list.
        private void GetChildrenRightId(bool recursion, Guid parentId, Guid peerId,
            RightEnum r, ref Dictionary<Guid, Pair<String, Guid>> lstFid)
        {
            //Get the parameters list
            List<IDbDataParameter> param = new List<IDbDataParameter>();

            //Recursive
            if (recursion)
            {
                // Assigning an instance field makes this method non-reentrant. Concurrent calls on
                // the same instance can swap each other's query text.
                sqlGetChildrenRightId = RECURSIVE_GET_CHILD_RIGHT;
                param.Add(DbManager.GetDbParameter("@parentId0", parentId));
                param.Add(DbManager.GetDbParameter("@parentId1", parentId));
                param.Add(DbManager.GetDbParameter("@peerId0", peerId));
                param.Add(DbManager.GetDbParameter("@peerId1", peerId));
            }
            //Non recursive
            else
            {
                sqlGetChildrenRightId = GET_CHILDREN_RIGHT_ID;
                param.Add(DbManager.GetDbParameter("@parentId0", parentId));
                param.Add(DbManager.GetDbParameter("@peerId0", peerId));
            }

            // The bit for right r. For example, r = 2 gives mask 4, and the test passes when perm
            // has bit 2 set.
            int rr = 1 << (int)r;

            using (DbDataReader dr = DbManager.ExecuteReader(null, sqlGetChildrenRightId, param.ToArray())) 
            {
                //This is the value we will set if no database value, if we have more
                //than one parent folder to get the right, we store this value
                int tmpPerm = Permission._INHERIT_RIGHT_FOLDER; //-1
                List<Guid> seenIds = new List<Guid>();
                while (dr.Read())
                {
                    Guid id = dr.GetGuid(0); //pk_folder_id
                    //Only the first row of an object (peer right before default) is used
                    if (seenIds.Contains(id))
                        continue;
                    seenIds.Add(id);
                    Guid fid = dr.GetGuid(1); //fk_folder_id
                    bool isFolder = (dr.GetString(3) == SEObjectTypes.Folder.ToString());
                    int perm;

                    //if this folder does not have a specific right for this peer
                    if (dr.IsDBNull(2))
                    {
                        //If we didn't get a parent folder right yet
                        if (tmpPerm == Permission._INHERIT_RIGHT_FOLDER)
                        {
                            // This may return -1 only if the stored chain ends in an inherit
                            // value. In that case the next null row resolves it again.
                            GetPermission(fid, peerId, out perm);
                            tmpPerm = perm;
                        }
                        else
                        {
                            perm = tmpPerm;
                        }
                    }
                    else
                    {
                        perm = dr.GetInt32(2);
                    }

                
                    // With perm equal to -1 (all bits set) every right passes, and a default of 0
                    // fails every right.
                    if ((rr & perm) == rr)//Test if this folder has the requested right
                    {
                        if (!lstFid.ContainsKey(id))
                            lstFid.Add(id, new Pair<String, Guid>(dr.GetString(3), parentId));
                    }
                    //If child is a folder, try to get his children.
                    if (isFolder)
                    {
                        // Folders are always descended into whether or not they matched, so
                        // objects with the right are found under folders that lack it.
                        GetChildrenRightId(true, id, peerId, r, ref lstFid);
                    }

                }
            }
        }

        /// <summary>
        /// Get the id and type of the objects that don't have the required right for this peer.
        /// </summary>
        /// <param name="parentId"></param> The id of the parent folder.
        /// <param name="peerId"></param> the id of this peer.
        /// <param name="r"></param> The required right.
        /// <param name="lst"></param> ref Dictionary that contain the list.
        private void GetChildrenNoRightId(bool recursion, Guid parentId,
            Guid peerId, RightEnum r, ref Dictionary<Guid, String> lst)
        {
            //Get the parameters list
            List<IDbDataParameter> param = new List<IDbDataParameter>();

            //Recursive
            if (recursion)
            {
                // As in GetChildrenRightId, the shared field makes concurrent use on one instance
                // unreliable.
                sqlGetChildrenNoRightId = RECURSIVE_GET_CHILD_RIGHT;
                param.Add(DbManager.GetDbParameter("@parentId0", parentId));
                param.Add(DbManager.GetDbParameter("@parentId1", parentId));
                param.Add(DbManager.GetDbParameter("@peerId0", peerId));
                param.Add(DbManager.GetDbParameter("@peerId1", peerId));
            }
            //Non recursive
            else
            {
                sqlGetChildrenNoRightId = GET_CHILD_RIGHT;
                param.Add(DbManager.GetDbParameter("@parentId0", parentId));
                param.Add(DbManager.GetDbParameter("@parentId1", parentId));
                param.Add(DbManager.GetDbParameter("@peerId0", peerId));
                param.Add(DbManager.GetDbParameter("@peerId1", peerId));
            }

            // The bit for right r. For example, r = 0 gives mask 1.
            int rr = 1 << (int)r;

            using (DbDataReader dr = DbManager.ExecuteReader(null, sqlGetChildrenNoRightId, param.ToArray()))
            {
                //This is the value we will set if no database value, if we have more
                //than one parent folder to get the right, we store this value
                int tmpPerm = Permission._INHERIT_RIGHT_FOLDER; //-1
                List<Guid> seenIds = new List<Guid>();
                while (dr.Read())
                {
                    Guid id = dr.GetGuid(0);
                    //Only the first row of an object (peer right before default) is used
                    if (seenIds.Contains(id))
                        continue;
                    seenIds.Add(id);
                    Guid fid = dr.GetGuid(1);
                    bool isFolder = (dr.GetString(3) == SEObjectTypes.Folder.ToString());
                    int perm;

                    //if this folder does not have a specific right for this peer
                    if (dr.IsDBNull(2))
                    {
                        //If we don't have a parent folder right yet
                        if (tmpPerm == Permission._INHERIT_RIGHT_FOLDER)
                        {
                            //get the right of this folder's parent
                            GetPermission(fid, peerId, out perm);
                            tmpPerm = perm;
                        }
                        else //if we already have a non null value of the parent folder right
                        {
                            perm = tmpPerm;
                        }
                    }
                    else //if this folder have this permission
                    {
                        perm = dr.GetInt32(2);
                    }



                    //Test if this folder does not have the requested right
                    if (!((rr & perm) == rr))
                    {
                        if (!lst.ContainsKey(id))
                            lst.Add(id, dr.GetString(3));

                    }
                    //If child is a folder, try to get his children.
                    else if (isFolder)//if have specific right
                    {
                        // Descends only into folders that have the right. A folder without it is
                        // recorded on its own, and its subtree is taken as covered by it.
                        GetChildrenNoRightId(true, id, peerId, r, ref lst);
                    }
                }
            }
        }

        /// <summary>
        /// Renvoyer les droits par defaut pour un dossier
        /// </summary>
        /// <param name="oid">id d'objet</param>
        /// <returns></returns>
        public int GetDefaultPermission(Guid oid)
        {
            int perm;
            // The peer is Guid.Empty, so this returns the resolved default right of the object, or
            // the system default, or 0.
            GetPermission(oid, Guid.Empty, out perm);
            return perm;
        }


        public void GetChildrenRight(Guid peerId, RightMatch match,
            List<Guid> lstfid,
            ref Dictionary<Guid, PeerObjectAndPermission> lstPerm)
        {
            // The cache maps a folder id to its resolved right and is shared across all roots of
            // this call, so each parent is resolved at most once.
            Dictionary<Guid, int> tmp=new Dictionary<Guid,int>();
            foreach(Guid k in lstfid)
            {
                // A root already present in the result is skipped along with its subtree.
                if(!lstPerm.ContainsKey(k))
                    GetChildrenRight(false,peerId,k,match,ref lstPerm,ref tmp);
            }
            tmp.Clear(); 
        }

        private void GetChildrenRight(bool recursion, Guid peerId, Guid parentId,
            RightMatch match, ref Dictionary<Guid, PeerObjectAndPermission> lstPerm,
                ref Dictionary<Guid,int> tmpPermission)
        {
            //Get the parameters list
            String sql;
            List<IDbDataParameter> param = new List<IDbDataParameter>();

            if (recursion)
            {
                sql = RECURSIVE_GET_CHILD_RIGHT;
                param.Add(DbManager.GetDbParameter("@parentId0", parentId));
                param.Add(DbManager.GetDbParameter("@parentId1", parentId));
                param.Add(DbManager.GetDbParameter("@peerId0", peerId));
                param.Add(DbManager.GetDbParameter("@peerId1", peerId));
            }
            //Non recursive
            else
            {
                sql = GET_CHILD_RIGHT;
                param.Add(DbManager.GetDbParameter("@parentId0", parentId));
                param.Add(DbManager.GetDbParameter("@parentId1", parentId));
                param.Add(DbManager.GetDbParameter("@peerId0", peerId));
                param.Add(DbManager.GetDbParameter("@peerId1", peerId));
            }


            using (DbDataReader dr = DbManager.ExecuteReader(null, sql, param.ToArray()))
            {
                while (dr.Read())
                {
                    Guid id = dr.GetGuid(0);
                    Guid pId = dr.GetGuid(1);
                    String name = dr.GetString(5);
                    bool isFolder = (dr.GetString(3) == SEObjectTypes.Folder.ToString());
                    int perm;

                    //if this folder does not have a specific right for this peer
                    if (dr.IsDBNull(2))
                    {
                        //If we have already seen this folder's parent folder
                        if (tmpPermission.ContainsKey(pId))
                        {
                            perm = tmpPermission[pId];
                        }
                        else //get the right of this folder's parent
                        {
                            GetPermission(pId, peerId, out perm);
                            tmpPermission.Add(pId, perm);
                        }
                    }
                    else //if this folder have this permission
                    {
                        perm = dr.GetInt32(2);
                        // Only folders with an explicit right are cached, because only they can be
                        // a parent of later rows.
                        if (isFolder)
                        {
                            if (!tmpPermission.ContainsKey(id))
                                tmpPermission.Add(id, perm);
                        }
                    }

                    bool test = false;
                    //test if the object don't have a record in the permission list.
                    if (!lstPerm.ContainsKey(id))
                    {
                        test = true;
                        if (match != null)
                        {
                            // Here t means perm holds the bit of right match.Right. For example,
                            // perm 3 with Right Write (bit 2) gives true, and perm 1 gives false.
                            bool t = (perm & (1 << (int)match.Right)) == (1 << (int)match.Right);
                            if (match.ChildrenWithRight)
                            {
                                if (!t)
                                    test = false;
                            }
                            else
                            {
                                if (t)
                                    test = false;
                            }
                        }
                        if (test)
                        {
                            PeerObjectAndPermission p = new PeerObjectAndPermission();
                            p.Name = name;
                            p.ObjectId = id;
                            p.ObjectType = dr.GetString(3);
                            p.Perm = perm;
                            p.ParentObjectId = pId;
                            lstPerm.Add(id, p);
                        }
                    }

                    // With no match, every object is recorded and every folder is descended into.
                    if (match == null)
                    {
                        if (isFolder)
                            GetChildrenRight(true, peerId, id, match, ref lstPerm,ref tmpPermission);
                        continue;
                    }


                    //If child is a folder, try to get the children.
                    if (match.ChildrenWithRight && isFolder)
                    {
                        GetChildrenRight(true, peerId, id, match, ref lstPerm, ref tmpPermission);
                    }
                    //If child is a folder that was not recorded.
                    else if (!match.ChildrenWithRight && isFolder && !test)
                    {
                        GetChildrenRight(true, peerId, id, match, ref lstPerm, ref tmpPermission);
                    }

                }
            }
        }



    }
}
