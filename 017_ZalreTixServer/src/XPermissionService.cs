/*
 * Remote facade over PermissionManager that answers permission queries for documents, folders and
 * other items, and saves permission changes. Query methods call Assert, which throws
 * RemoteAccessNoReady while the context reports remote access disabled, then convert Permission
 * objects into DTOs with a private XObjectCreator. SavePermission does the reverse: it converts
 * the DTOs back, then loads the group, folder or document from its service singleton and hands it
 * the custom and default permissions together with the save context. As a MarshalByRefObject with
 * no lease, the instance stays reachable by remote clients.
 */
using System;
using System.Collections.Generic;

using ZalreTix.Remote.Server;
using ZalreTix.Remote.Dto;
using ZalreTix.Server.State;
using Com.EltaNex.Common.CalneDex.Permissions;

using ZalreTix.Remote.Utils;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using SEInterfaces;
using SEInterfaces.Permissions;

namespace ZalreTix.Server
{
    /// <summary>
    /// Permission Remote Facade
    /// </summary>
    public class XPermissionService : MarshalByRefObject, IXPermissionService
    {
        #region Private Members
        /// <summary>
        /// Supplies the remote-access flag that Assert checks before each query.
        /// </summary>
        private readonly IServerStateContext context;
        /// <summary>
        /// Created once per facade and used for every conversion in both directions.
        /// </summary>
        private readonly XObjectCreator creator;
        #endregion

        /// <summary>
        /// Need override this methode to infinit lifetime
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #region Ctor

        public XPermissionService(IServerStateContext context)
        {
            this.context = context;
            this.creator = new XObjectCreator();
        }

        private void Assert()
        {
            // Every public path leads here, directly or through an overload, before
            // PermissionManager is touched.
            if (context.RemoteAccessEnabled == false)
                throw new RemoteAccessNoReady();
        }

        #endregion

        #region Service Methodes

        /// <summary>
        /// Get document permission
        /// </summary>
        /// <param name="documentId">document id</param>
        /// <param name="peerId">peer id</param>
        /// <returns></returns>
        public XPermission GetDocumentPermission(Guid documentId, Guid peerId)
        {
            this.Assert();
            // The object type is given explicitly, unlike the overload below, which passes only
            // the item and peer ids.
            Permission p = PermissionManager.GetPermission(documentId, SEObjectTypes.Document, peerId);
            return this.creator.CreateSimplePermission(p);
        }

        /// <summary>
        /// Get folder permission
        /// </summary>
        /// <param name="folderId">folder id</param>
        /// <param name="peerId">peer id</param>
        /// <returns></returns>
        public XPermission GetFolderPermission(Guid folderId, Guid peerId)
        {
            this.Assert();
            Permission p = PermissionManager.GetPermission(folderId, SEObjectTypes.Folder, peerId);
            return this.creator.CreateSimplePermission(p);
        }
        /// <summary>
        /// Get Permission
        /// </summary>
        /// <param name="itemId">Document id or folder id</param>
        /// <param name="peerId">Peer id</param>
        /// <returns></returns>
        public XPermission GetPermission(Guid itemId, Guid peerId)
        {
            this.Assert();
            Permission p = PermissionManager.GetPermission(itemId, peerId);
            return this.creator.CreateSimplePermission(p);
        }
        /// <summary>
        /// Get local permission
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public XPermission GetPermission(Guid itemId)
        {
            // Uses the global local peer id, so this answers the local peer's own permission and
            // runs Assert through the two-argument overload.
            return this.GetPermission(itemId, Com.EltaNex.Common.Global.Data.PeerId);
        }

        public Dictionary<Guid, XPeerObjectPermission> GetCustomPeersDocPermission(Guid oid)
        {
            return this.GetCustomPeersPermission(oid, SEObjectTypes.Document);
        }

        private Dictionary<Guid, XPeerObjectPermission> GetCustomPeersPermission(Guid oid, SEObjectTypes t)
        {
            this.Assert();
            Dictionary<Guid, Permission> retDocs = PermissionManager.GetCustomPeersPermission(oid, t);
            // A null answer from the manager is passed on as null, not as an empty dictionary.
            if (retDocs == null)
                return null;

            Dictionary<Guid, XPeerObjectPermission> doc = new Dictionary<Guid, XPeerObjectPermission>();
            foreach (KeyValuePair<Guid, Permission> item in retDocs)
            {
                // Keys are copied from the source dictionary, so they are unique and Add cannot
                // fail on duplicates; two entries give two DTOs under the same peer ids.
                doc.Add(item.Key, this.creator.CreatePermission(item.Value));
            }
            return doc;
        }

        public Dictionary<Guid, XPeerObjectPermission> GetCustomPeersFolderPermission(Guid oid)
        {
            return this.GetCustomPeersPermission(oid, SEObjectTypes.Folder);
        }

        public bool IsInheritPermission(Guid oid, Guid pid)
        {
            this.Assert();
            return PermissionManager.IsInheritPermission(oid, pid);
        }

        public void SavePermission(Guid oid, XObjectType type,
            List<XPeerObjectPermission> lstCustomPerm, XPeerObjectPermission newDefaultPerm, XSavePermissionContext xspi)
        {
            this.Assert();
            List<Permission> p = new List<Permission>();
            // Every custom DTO is converted before anything is loaded, so a conversion error stops
            // the save before any object is touched; a null list makes the foreach throw.
            foreach (XPeerObjectPermission xpop in lstCustomPerm)
            {
                p.Add(this.creator.CreatePermissionFromX(xpop));
            }

            Permission def = this.creator.CreatePermissionFromX(newDefaultPerm);
            SavePermissionContext spc = this.creator.CreateSavePermissionContextFromX(xspi);

            // Only Group, Folder and Document are handled; any other XObjectType falls through the
            // switch and nothing is saved, with no error.
            switch (type)
            {
                case XObjectType.Group:
                    IGroup group = GroupServiceSingleton.Get().LoadGroupById(oid);
                    // The loaded object is used without a null check, so the id must name an
                    // existing object of the given type.
                    group.SavePermission2(p, def, spc);
                    break;
                case XObjectType.Folder:
                    IFolder folder = FolderServiceSingleton.Get().LoadFolderById(oid);
                    folder.SavePermission2(p, def, spc);
                    break;
                case XObjectType.Document:
                    IDocument document = DocumentServiceSingleton.Get().LoadDocumentById(oid);
                    document.SavePermission2(p, def, spc);
                    break;
            }
        }
        #endregion
    }
}
