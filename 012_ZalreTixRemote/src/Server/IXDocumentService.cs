using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
	/// <summary>
    /// Document service.
	/// </summary>
	public interface IXDocumentService
    {
        /// <summary>
        /// Checks if the release is at the top of the specified document. 
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <returns>True if the release is in conflict with another..</returns>
		bool IsReleaseInConflict(Guid releaseId);
        
        /// <summary>
        /// Checks if the id corrsepond to a document.
        /// </summary>
        /// <param name="documentId">The guid to check.</param>
        /// <returns>True if the guid correponds to a document.</returns>
		bool IsDocument(Guid documentId);
        
        /// <summary>
        /// Copies the document to.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="folderId">The folder id.</param>
		void CopyTo(Guid documentId, Guid folderId);
        
        /// <summary>
        /// Find the locked documents in/below a parent folder..
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        /// <returns>List of locked documents.</returns>
		IList<XDocument> FindCheckedOut(Guid parentId);
        
        /// <summary>
        /// Queue of documents to indexed..
        /// </summary>
		IList<XIdxQueuedObject> IdxQueuedObjects { get; }
        
        /// <summary>
        /// Is the release indexed.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <returns>True if the release is indexed.</returns>

		bool IsReleaseIndexed(Guid releaseId);


        /// <summary>
        /// Is the document indexed.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>True if the document is indexed.</returns>
		bool IsDocumentIndexed(Guid documentId);
        
        /// <summary>
        /// Is the release lock.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <param name="documentId">The document id.</param>
        /// <returns></returns>
		XCheckOut IsCheckedOutRelease(Guid releaseId, Guid documentId);
        
        /// <summary>
        /// Is the release complete.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="releaseId">The release id.</param>
        /// <returns>True if the release is complete.</returns>
		bool IsReleaseComplete(Guid documentId, Guid releaseId);
        
        /// <summary>
        /// Check-in the document.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="path">The path.</param>
        /// <param name="msg">The message.</param>
        /// <param name="formDisk">if set to <c>true</c> from disk.</param>
		void CheckIn(Guid documentId, string path, string msg, bool formDisk);
        
        /// <summary>
        /// Should synchoronize the document.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>True if the document should be synchonrized.</returns>
		bool IsDiskDocSync(Guid documentId);
        
        /// <summary>
        /// Saves the merge source.
        /// </summary>
        /// <param name="targetId">The target id.</param>
        /// <param name="sourcesId">The sources id.</param>
		void SaveMergeSource(Guid targetId, IList<Guid> sourcesId);
        
        /// <summary>
        /// Saves the release on FS.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <param name="path">The path.</param>
        /// <param name="setReadOnly">if set to <c>true</c> [set read only].</param>
        /// <returns>The fullname of the release if successfull.</returns>
		string SaveReleaseOnFS(Guid releaseId, string path, bool setReadOnly);
        
        /// <summary>
        /// Saves the latest release on FS.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="path">The path.</param>
        /// <param name="setReadOnly">if set to <c>true</c> [set read only].</param>
        void SaveLatestReleaseOnFS(Guid documentId, string path, bool setReadOnly);
        
        /// <summary>
        /// Deletes the release.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
		void DeleteRelease(Guid releaseId);
        
        /// <summary>
        /// Validates the release.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
		void ValidateRelease(Guid releaseId);
        
        /// <summary>
        /// Gets the release.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>The release.</returns>
		XRelease GetRelease(Guid documentId);
        
        /// <summary>
        /// Renames the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
		void Rename(Guid id, string name);
        
        /// <summary>
        /// Asks for synchronization for.
        /// </summary>
        /// <param name="dids">The dids.</param>
		void AskForSynchronizationFor(List<Guid> dids);
        
        /// <summary>
        /// Marks the as read.
        /// </summary>
        /// <param name="documentId">The document id.</param>
		void MarkAsRead(Guid documentId);
        
        /// <summary>
        /// Gets the conflicted releases.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>Collection of conflicted release</returns>
		IList<XRelease> GetConflictedReleases(Guid documentId);
        
        /// <summary>
        /// Gets the locks.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>The list of lock.</returns>
		IList<XCheckOut> GetCheckOuts(Guid documentId);
        
        /// <summary>
        /// Determines whether this instance can print.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can print; otherwise, <c>false</c>.
        /// </returns>
		bool CanPrint(Guid documentId);
        
        /// <summary>
        /// Loads the document by id.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>The XDocument.</returns>
		XDocument LoadDocumentById(Guid documentId);
        
        /// <summary>
        /// Loads the release by id.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <returns>The XRelease.</returns>
		XRelease LoadReleaseById(Guid releaseId);
        
        /// <summary>
        /// Determines whether [is check out by peer] [the specified document id].
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="peerId">The peer id.</param>
        /// <returns>
        /// 	<c>true</c> if [is check out by peer] [the specified document id]; otherwise, <c>false</c>.
        /// </returns>
		bool IsCheckOutByPeer(Guid documentId, Guid peerId);
        
        /// <summary>
        /// Determines whether [is image type] [the specified file name].
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// 	<c>true</c> if [is image type] [the specified file name]; otherwise, <c>false</c>.
        /// </returns>
		bool IsImageExtension(string fileName);
        
        /// <summary>
        /// Incompletes the release id.
        /// </summary>
        /// <returns>List of incomplete release id.</returns>
		IList<Guid> IncompleteReleaseId();
        
        /// <summary>
        /// Determines whether [is document complete] [the specified id].
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// 	<c>true</c> if [is document compete] [the specified id]; otherwise, <c>false</c>.
        /// </returns>
		bool IsDocumentComplete(Guid id);
        
        /// <summary>
        /// Saves the document on file system.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>True if the document is saved in the file system.</returns>
		bool SaveDocumentOnFileSystem(Guid id);
        
        /// <summary>
        /// Determines whether document is in se folder.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// 	<c>true</c> if [id] [the specified id]; otherwise, <c>false</c>.
        /// </returns>
		bool IsInSEFolder(Guid id);

        /// <summary>
        /// Gets the release history.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The releases of the document.</returns>
		IList<XRelease> GetReleaseHistory(Guid id);
        
        /// <summary>
        /// Undoes the check out.
        /// </summary>
        /// <param name="id">The id.</param>
		void UndoCheckOut(Guid id);
        
        /// <summary>
        /// Gets the last releaase.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns>The last release.</returns>
		XRelease GetLastCompleteRelease(Guid guid);
        
        /// <summary>
        /// Determines whether [try complete] [the specified document id].
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="releaseId">The release id.</param>
		void TryComplete(Guid documentId, Guid releaseId);
        
        /// <summary>
        /// Deletes the document from FS.
        /// </summary>
        /// <param name="documentId">The document id.</param>
		void DeleteDocumentFromFS(Guid documentId);
        
        /// <summary>
        /// Deletes the release from FS.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
		void DeleteReleaseFromFS(Guid releaseId);
        
        /// <summary>
        /// Checks the out.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="refreleaseId">The refrelease id.</param>
        /// <param name="message">The message.</param>
		void CheckOut(Guid documentId, Guid refreleaseId, string message);

		/// <summary>
		/// Signature of the document's disk copy.
		/// </summary>
		string GetDiskSignature(Guid documentId);

        /// <summary>
        /// Removes the temp release. 
        /// </summary>
        /// <param name="releaseId">The releaseId.</param>
        void RemoveTempRelease(Guid releaseId);
        
        /// <summary>
        /// Copies to with new name.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="folderId">The folder id.</param>
        /// <param name="newName">The name of the new doc.</param>
        void CopyToWithNewName(Guid documentId, Guid folderId, string newName);
        
        /// <summary>
        /// Partial destroy of a document..
        /// </summary>
        /// <param name="documentId">The document id.</param>
        void PartialDestroy(Guid documentId);
        
        /// <summary>
        /// Activates the temp storage.
        /// </summary>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <param name="documentId">The document id.</param>
        void ActivateTempStorage(bool activate, Guid documentId);

        /// <summary>
        /// Gets the storage path.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        string GetStoragePath(Guid documentId);

        /// <summary>
        /// Turns disk synchronization of one document on or off.
        /// </summary>
        void SynchronizeDiskStorage(bool active, Guid documentId);

        /// <summary>
        /// Returns a bool indicating if the document should be opened on disk.
        /// </summary>
        /// <returns></returns>
        bool? ShouldOpenDiskVersion(Guid documentId);

        /// <summary>
        /// Returns a bool indicating if the document should be opened from the temporary
        /// version, if any, in Synchro storage.
        /// </summary>
        /// <returns></returns>
        bool ShouldOpenTemporaryVersion(Guid documentId);

        /// <summary>
        /// Gets the merge sources for the provided release.
        /// </summary>
        /// <param name="releaseId">The release id</param>
        /// <returns>The specified release's merge source.</returns>
        IEnumerable<XMergeSource> GetMergeSources(Guid releaseId);
    }
}
