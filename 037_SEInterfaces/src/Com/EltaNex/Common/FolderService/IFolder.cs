using System;
using System.Collections;
using System.Collections.Generic;
using SEInterfaces;
using SEInterfaces.Remotable;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.FolderService
{
    /// <summary>
    /// A folder of a working group, holding sub-folders and documents.
    /// </summary>
    public interface IFolder : IFSObject
    {
        string Description { get; set; }
        Guid GroupId { get; }
        Guid ParentId { get; }
        IGroup Group { get; }
        IFolder Parent { get; }
        List<IFolder> Folders { get; }
        List<IDocument> Documents { get; }
        /// <summary>
        /// Typed as IFSObject, so the list can hold both folders and documents.
        /// </summary>
        List<IFSObject> DeletedObject { get; }
        bool IsEmpty { get; }
        bool HasFolders { get; }
        bool HasFoldersDeleted { get; }

        void CommitChanges();
        IFolder AddFolder(string name, string description, string properties);
        /// <summary>
        /// Takes the same permission arguments as SavePermission2, on top of those of AddFolder.
        /// </summary>
        IFolder AddFolderMode(string name, string description, string properties, List<Permission> lstCustomPerm, Permission newDefaultPerm);
        IDocument AddDocument(string path, string description, string properties);
        void MoveTo(IFolder target);
        /// <summary>
        /// Takes isFolder, so the same name can be resolved differently for a folder and for a
        /// document.
        /// </summary>
        string ResolveCollusion(string name, bool isFolder);
        void SavePermission2(List<Permission> lstCustomPerm, Permission newDefaultPerm, SavePermissionContext savePermContext);
    }
}
