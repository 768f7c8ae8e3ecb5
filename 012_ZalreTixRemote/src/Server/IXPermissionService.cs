/*
 * Reads a peer's permission on a document, a folder or any item, lists custom permissions keyed by
 * Guid, and saves an object's custom and default permissions together.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
    public interface IXPermissionService
    {
        XPermission GetDocumentPermission(Guid documentId, Guid peerId);
        XPermission GetFolderPermission(Guid folderId, Guid peerId);
        XPermission GetPermission(Guid itemId, Guid peerId);
        Dictionary<System.Guid, XPeerObjectPermission> GetCustomPeersDocPermission(Guid oid);
        Dictionary<System.Guid, XPeerObjectPermission> GetCustomPeersFolderPermission(Guid oid);
        bool IsInheritPermission(Guid oid, Guid pid);

        /// <summary>
        /// Takes the whole custom list, the new default and a context value in a single call.
        /// </summary>
        void SavePermission(System.Guid oid, XObjectType type,
            List<XPeerObjectPermission> lstCustomPerm, Dto.XPeerObjectPermission newDefaultPerm, XSavePermissionContext spi);
    }
}
