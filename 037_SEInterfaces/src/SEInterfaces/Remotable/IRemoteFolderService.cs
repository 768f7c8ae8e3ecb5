namespace SEInterfaces.Remotable
{
    using System;
    using System.Collections.Generic;
    using Com.EltaNex.Common.CalneDex.Permissions;

    /// <summary>
    /// Folder and document lookup and creation within the group tree.
    /// </summary>
    public interface IRemoteFolderService : IRemoteService
    {
        /// <summary>
        /// Find out if a folder is empty
        /// </summary>
        /// <param name="folderId">the folder id</param>
        /// <returns>true if the folder is empty</returns>
        bool FolderIsEmpty(Guid folderId);

        /// <summary>
        /// Returns the folder identified by the id
        /// </summary>
        /// <param name="folderId">the identifier of the folder</param>
        /// <returns>the folder</returns>
        IRemoteFolder GetFolderById(Guid folderId);

        /// <summary>
        /// Find out if a folder exists.
        /// A folder is identified by it's name and the id of the folder in which it is located.
        /// </summary>
        /// <param name="name">the name of the folder to find</param>
        /// <param name="parentFolderId">the id of the folder in which the folder is, can be Guid.Empty if this is the root</param>
        /// <returns></returns>
        bool FolderExists(string name, Guid parentFolderId);

        /// <summary>
        /// Find out if a document exists
        /// </summary>
        /// <param name="name">the document's name</param>
        /// <param name="folderId">the id of the folder in which the document is located, Guid.Empty if the parent folder is the root</param>
        /// <returns>true if the document exists, false otherwise</returns>
        bool DocumentExists(string name, Guid folderId);

        /// <summary>
        /// Find out if a folder exists and gets its id
        /// </summary>
        /// <param name="name">the folder's name</param>
        /// <param name="parentFolderId">the parent folder's id, Guid.Empty if parent folder is the root</param>
        /// <param name="folderId">the resulting folder id</param>
        void FolderExists(string name, Guid parentFolderId, out Guid folderId);

        /// <summary>
        /// Find out if a document exists and get its id
        /// </summary>
        /// <param name="name">the document's name</param>
        /// <param name="folderId">the folder in which it is located, Guid.Empty if the parent folder is the root</param>
        /// <param name="documentId">the document id</param>
        void DocumentExists(string name, Guid folderId, out Guid documentId);


        /// <summary>
        /// Gets the subfolders of a the folder given by its id.
        /// </summary>
        /// <param name="folderId">the folder id</param>
        /// <returns>a list of the subfolders</returns>
        IList<IRemoteFolder> GetSubFolders(Guid folderId);

        /// <summary>
        /// Gets the documents inside the given folder identified by its id.
        /// </summary>
        /// <param name="folderId">id of the folder</param>
        /// <returns>a list of the documents</returns>
        IList<IRemoteDocument> GetDocuments(Guid folderId);

        /// <summary>
        /// Adds a document in a given folder.
        /// </summary>
        /// <param name="parentId">id of the parent folder</param>
        /// <param name="documentPath">the path to the document on the file system</param>
        /// <param name="description">the description</param>
        /// <param name="properties">the properties</param>
        /// <returns>the linked remote document</returns>
        IRemoteDocument AddDocument(Guid parentId, string documentPath, string description, string properties);

        /// <summary>
        /// Adds a folder in a given parent folder.
        /// </summary>
        /// <param name="parentId">id of the parent folder</param>
        /// <param name="name">the name</param>
        /// <param name="description">the description</param>
        /// <param name="properties">the properties</param>
        /// <returns></returns>
        IRemoteFolder AddFolder(Guid parentId, string name, string description, string properties);

        /// <summary>
        /// Moves a folder to a different location
        /// </summary>
        /// <param name="folderId">the id of the folder to be moved</param>
        /// <param name="toFolderId">the id of the folder in which it should be moved or Guid.Empty if it should be moved in the SE folder</param>
        void MoveFolder(Guid folderId, Guid toFolderId);
        /// <summary>
        /// Counts start from a folder id, while GetAllGroupsSubFoldersCount starts from a peer id.
        /// </summary>
        int GetRecursiveSubFoldersCount(Guid parentFolderId);
        /// <summary>
        /// Gets the number of sub folders recursively starting form all the groups of one peer
        /// </summary>
        /// <param name="peerId">The peer id</param>
        /// <returns></returns>
        int GetAllGroupsSubFoldersCount(Guid peerId);
        /// <summary>
        /// The total of the live documents' sizes, a long as a document's size is.
        /// </summary>
        long GetFolderSize(Guid fid);
        /// <summary>
        /// Takes the parent id, the candidate name and whether the object is a folder, and returns
        /// a name as a string.
        /// </summary>
        string ResolveCollusion(Guid parentId, string name, bool isFolder);
    }
}
