namespace SEInterfaces.Remotable
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using Com.EltaNex.Common.DocumentService;

    /// <summary>
    /// Document operations exposed to the shell; listeners registered through IRemoteService
    /// receive RemoteFSEvent notifications.
    /// </summary>
    public interface IRemoteDocumentService : IRemoteService
    {
        /// <summary>
        /// Retrieves all recycle data.
        /// </summary>
        IList<IRemoteFSObject> FindRecycleData(Guid parentObject, int type);
        /// <summary>
        /// Returns the list of all our documents which are checked out (either normally or forced).
        /// </summary>
        /// <returns>a list of the documents which are checked out</returns>
        IList<IRemoteDocument> FindCheckedOutDoc(Guid parentId);

        /// <summary>
        /// Takes the release id, not the document id.
        /// </summary>
        void ValidateRelease(Guid releaseId);
        /// <summary>
        /// The tooltip comes back through the out parameter, so one remote call yields both the
        /// overlay and its text.
        /// </summary>
        OverlayReleaseType GetReleaseOverlay(Guid releaseId, out string toolTips);
        OverlayDocumentType GetDocumentOverlay(Guid documentId, out string toolTips);
        IList<IRemoteRelease> GetReleases(Guid documentId);

        /// <summary>
        /// Returns the document identified by the given id
        /// </summary>
        /// <param name="did">the id of the document</param>
        /// <returns>the corresponding document</returns>
        IRemoteDocument LoadDocumentById(Guid did);

        /// <summary>
        /// Saves the document on the file system
        /// </summary>
        /// <param name="did">the id of the document</param>
        void SaveOnFS(Guid did);

        // move a document in a different folder
        IRemoteDocument MoveDocument(Guid documentId, Guid toFolderId);

        /// <summary>
        /// Keyed by document id, not by check-out id.
        /// </summary>
        void UndoCheckOut(Guid documentId);

        /// <summary>
        /// Handlers get an event type plus a string-keyed argument dictionary whose keys depend on
        /// the event type.
        /// </summary>
        event RemoteFSEventHandle RemoteFSEvent;
        /// <summary>
        /// Counts start from a folder id, while the next method starts from a peer id across all
        /// its groups.
        /// </summary>
        int GetRecursiveDocumentsCount(Guid folderId);
        int GetAllGroupsDocumentsCount(Guid peerId);

        /// <summary>
        /// Takes a document id and answers whether that document lies in the SE folder.
        /// </summary>
        bool IsInSEFolder(Guid did);

        /// <summary>
        /// CheckOut is a concrete type, so it crosses the remoting boundary as a value rather than
        /// as a remote reference.
        /// </summary>
        List<CheckOut> GetCheckOuts(Guid did);

        /// <summary>
        /// Release lookup by release id; documents use LoadDocumentById.
        /// </summary>
        IRemoteRelease LoadReleaseById(Guid rid);

    }
}
