using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// Summary description for IXFolderService.
    /// </summary>
	public interface IXFolderService
    {
		/// <summary>
		/// Moves the list to.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		/// <param name="destinationFolderId">The destination folder id.</param>
		/// <param name="Lstfid">The LSTFID.</param>
		void MoveListTo(Guid groupId, Guid destinationFolderId, Dictionary<Guid, ZalreTixPair<string, Guid>> Lstfid);
        
        /// <summary>
        /// Determines whether the specified GUID is a folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified GUID is a folder; otherwise, <c>false</c>.
        /// </returns>
		bool IsFolder(Guid folderId);
        
        /// <summary>
        /// Gets the deleted items.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>Deleted items.</returns>
		List<Guid> GetDeletedItems(Guid folderId);
        
        /// <summary>
        /// Destroys the specified GID.
        /// </summary>
        /// <param name="gid">The GID.</param>
        /// <param name="lst">The LST.</param>
		void Destroy(Guid gid, Dictionary<Guid, string> lst);
        
        /// <summary>
        /// Undeletes the list.
        /// </summary>
        /// <param name="gid">The GID.</param>
        /// <param name="lst">The LST.</param>
		void UndeleteList(Guid gid, Dictionary<Guid, string> lst);
        
        /// <summary>
        /// Determines whether the specified folder has children deleted.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified folder has children deleted; otherwise, <c>false</c>.
        /// </returns>
		bool ContainsDeleted(Guid folderId);
        
        /// <summary>
        /// Determines whether [has deleted parent] [the specified folder id].
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>
        /// 	<c>true</c> if [has deleted parent] [the specified folder id]; otherwise, <c>false</c>.
        /// </returns>
		bool HasDeletedParent(Guid folderId);
        
        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="destinationId">The destination id.</param>
		void CopyTo(Guid folderId, Guid destinationId);
        
        /// <summary>
        /// Containses the invalid doc.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns></returns>
		XInvalidDocs ContainsInvalidDoc(Guid folderId);
        
        /// <summary>
        /// Determines whether [is descendant of] [the specified parent id].
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        /// <param name="childId">The child id.</param>
        /// <returns>
        /// 	<c>true</c> if [is descendant of] [the specified parent id]; otherwise, <c>false</c>.
        /// </returns>
		bool IsDescendantOf(Guid parentId, Guid childId);
        
        /// <summary>
        /// Finds the deletable items.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns>The deletables items</returns>
		IList<ZalreTixTriplet<Guid, XObjectType, string>> FindDeletableItems(IList<ZalreTixPair<Guid, XObjectType>> list);
        
        /// <summary>
        /// Asks for synchronization for.
        /// </summary>
        /// <param name="fids">The fids.</param>
		void AskForSynchronizationFor(List<Guid> fids);
        
        /// <summary>
        /// Marks the as read.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
		void MarkAsRead(Guid folderId);
        
        /// <summary>
        /// Renames the specified new name.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <param name="folderId">The folder id.</param>
		void Rename(string newName, Guid folderId);
        
        /// <summary>
        /// Updates the specified new name.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <param name="description">The description.</param>
        /// <param name="folderId">The folder id.</param>
		void Update(string newName, string description, Guid folderId);
        
        /// <summary>
        /// Folders the exists.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentId">The parent id.</param>
        /// <returns>
        /// 	<c>true</c> if [the specified name] [the specified parent id]; otherwise, <c>false</c>.
        /// </returns>
		bool FolderExists(string name, Guid parentId);
        
        /// <summary>
        /// Folders the exists.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="folderId">The folder id.</param>
		void FolderExists(string name, Guid parentId, out Guid folderId);
        
        /// <summary>
        /// Determines whether the specified folder id is empty.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified folder id is empty; otherwise, <c>false</c>.
        /// </returns>
		bool IsEmpty(Guid folderId);

		/// <summary>
		/// Loads the folder by id.
		/// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>The XFolder.</returns>
		XFolder LoadFolderById(Guid folderId);

		/// <summary>
		/// Gets the folders.
		/// </summary>
		/// <param name="folderId">The folder id.</param>
        /// <returns></returns>
		IList<XFolder> GetFolders(Guid folderId);

		/// <summary>
		/// Gets the documents.
		/// </summary>
		/// <param name="folderId">The folder id.</param>
        /// <returns></returns>
		IList<XDocument> GetDocuments(Guid folderId);

		/// <summary>
        /// Adds the folder.
		/// </summary>
		/// <param name="parentId">The parent id.</param>
		/// <param name="n">Name of the folder.</param>
		/// <param name="d">The description.</param>
        /// <param name="p">The path.</param>
        /// <returns></returns>
        XFolder AddFolder(Guid parentId, string n, string d, string p);
        
		/// <summary>
        /// Adds the folder in mode synchro.
		/// </summary>
		/// <param name="parentId">The parent id.</param>
		/// <param name="n">Name of the folder.</param>
		/// <param name="d">The description.</param>
        /// <param name="p">The path.</param>
		/// <param name="listCustomPerm">The list custom perm.</param>
		/// <param name="defaultPerm">The default perm.</param>
        /// <returns></returns>
        XFolder AddFolderMode(Guid parentId, string n, string d, string p, 
            List<XPeerObjectPermission> listCustomPerm, XPeerObjectPermission defaultPerm);
        
		/// <summary>
		/// Adds the document.
		/// </summary>
		/// <param name="folderId">The folder id.</param>
		/// <param name="path">The path.</param>
		/// <param name="d">The d.</param>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        XDocument AddDocument(Guid folderId, string path, string d, string p);
      
		/// <summary>
        /// Resolves the collusion.
		/// </summary>
		/// <param name="parentId">The parent id.</param>
		/// <param name="fullName">The full name.</param>
		/// <param name="isFolder">if set to <c>true</c> [is folder].</param>
        /// <returns>The new objectName.</returns>
        string ResolveCollusion(Guid parentId, string fullName, bool isFolder);
        
        /// <summary>
        /// Deletes the specified group id.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="items">The items.</param>
		void Delete(Guid groupId, IList<ZalreTixPair<Guid, XObjectType>> items);
        
        /// <summary>
        /// Copies to with new name.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="destinationId">The destination id.</param>
        /// <param name="newName">The new name.</param>
		void CopyToWithNewName(Guid folderId, Guid destinationId, string newName);
        
        /// <summary>
        /// Documentses the exists.
        /// </summary>
        /// <param name="documentName">Name of the document.</param>
        /// <param name="folderId">The folder id.</param>
		bool DocumentExists(string documentName, Guid folderId);
        
        /// <summary>
        /// Adds the sub folders.
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        /// <param name="names">The names.</param>
        /// <returns></returns>
		XFolder AddSubFolders(Guid parentId, String[] names);
        
        /// <summary>
        /// Destroys the list.
        /// </summary>
        /// <param name="items">The items.</param>
		void DestroyList(IList<Guid> items);
        
        /// <summary>
        /// Make a folder partial destroy.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        void PartialDestroy(Guid folderId);
    }
}
