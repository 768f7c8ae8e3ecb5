using System;
using System.Collections;
using System.Collections.Generic;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.CalneDex;

namespace SEInterfaces
{
    // BEGIN_LINT_OK
    public interface IDocumentService
    {
        /// <summary>
        /// event when a release has been deleted
        /// </summary>
        event ReleaseDeletedHandler ReleaseDeleted;
        /// <summary>
        /// event when a document comes from the net
        /// </summary>
        event DocumentTransfertDataArrivedHandler DocumentTransfertDataArrived;
        /// <summary>
        /// event when a document comes from the net 
        /// (after all transfers have completed)
        /// </summary>
        event DocumentCreatedOrModifiedHandler DocumentCreatedOrModified;
        /// <summary>
        /// event when a document's meta data has changed
        /// </summary>
        event DocumentDataChangedHandler DocumentDataChanged;
        /// <summary>
        /// event when a document has been moved
        /// </summary>
        event DocumentMovedToHandler DocumentMoved;
        /// <summary>
        /// when content has been added to the release
        /// </summary>
        event DocumentContentAddedHandler DocumentContentAdded;
        /// <summary>
        /// when a document has been checked out
        /// </summary>
        event DocumentCheckedOutHandler DocumentCheckedOut;
        /// <summary>
        /// when a checkout has been cancelled
        /// </summary>
        event DocumentCheckOutCancelledHandler DocumentCheckOutCancelled;
        /// <summary>
        /// when a document has been checked in
        /// </summary>
        event DocumentCheckedInHandler DocumentCheckedIn;
        /// <summary>
        /// when conflict have been detected while checking in
        /// </summary>
        event DocumentConflictsFoundHandler DocumentConflictsFound;
        /// <summary>
        /// all conflicts have been found (soon enough)
        /// </summary>
        event DocumentValidationConflictsFoundHandler DocumentValidationConflictsFound;
        /// <summary>
        /// when a document has been deleted
        /// </summary>
        event DocumentDeletedHandler DocumentDeleted;
        /// <summary>
        /// when a document has been destroyed
        /// </summary>
        event DocumentDeletedHandler DocumentDestroyed ;
        /// <summary>
        /// when a document has been undeleted
        /// </summary>
        event DocumentUndeletedHandler DocumentUndeleted;
        /// <summary>
        /// perform when the server does not accept a method
        /// </summary>
        event EventHandler<RightsEventArgs> LackOfRights;
        /// <summary>
        /// when a document (local) has been created, deleted or modified
        /// </summary>
        event EventHandler DocumentChanged;
        /// <summary>
        /// when a release (local) has been created or deleted or modified
        /// </summary>
        event EventHandler ReleasedChanged;

        /// <summary>
        /// for a synchronization
        /// </summary>
        void AskForSynchronizationFor(List<Guid> dids);
        /// <summary>
        /// for a synchronization (level for "more" synchronization)
        /// </summary>
        void AskForSynchronizationFor(List<Guid> dids, int level);
        /// <summary>
        /// create or modify (to create, create a parameters with gid, did, fid, cid)
        /// </summary>
        /// <param name="gid">group</param>
        /// <param name="did">document (null for create, passing an id for modify)</param>
        /// <param name="fid">folder</param>
        /// <param name="cid">creator (null if the local peer)</param>
        /// <param name="parameters">name, description, crc, size, time</param>
        /// <returns></returns>
        IDocument CreateOrModifyDocument(Guid gid, Guid did, Guid fid, Guid cid, Dictionary<string, object> parameters);
        /// <summary>
        /// Same operation with the parameters passed one by one; sign is the signature text of the
        /// content.
        /// </summary>
        IDocument CreateOrModifyDocument(Guid gid, Guid did, Guid fid,
            Guid cid, string n, string d, long size, string sign, DateTime t);
        /// <summary>
        /// Load a document from its id
        /// </summary>
        IDocument LoadDocumentById(Guid id);
        /// <summary>
        /// find or create a (empty) document with the id
        /// </summary>
        IDocument FindOrCreateDocument(Guid id);
        /// <summary>
        /// find in server a document which has been check-out by me
        /// </summary>
        void FindCheckedOutDoc(IList l, Guid id);
        /// <summary>
        /// find a release
        /// </summary>
        IRelease FindRelease(Guid id);
        /// <summary>
        /// commit locally and notify to be saved
        /// (this will be saved again at the end of the transaction but it is better to not loose datas)
        /// </summary>
        void CommitChanges(IDocument d);
        /// <summary>
        /// Check if the filename with the id of the folder's name
        /// already exists. It sleects the view with
        /// (name,id) of every document in the folder
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fid"></param>
        /// <returns></returns>
        bool FileExists(string filename, Guid fid);
        /// <summary>
        /// Check the last release of a document and choose it if necessary
        /// (last release should be up to date, should not contain conflicts
        /// and should be "fully" read)
        /// </summary>
        /// <param name="did">document id</param>
        /// <returns></returns>
        bool SaveDocument(Guid did);
        /// <summary>
        /// Save a release as a file in a directory
        /// </summary>
        /// <param name="rid">id of the release</param>
        /// <param name="savePath">directory</param>
        /// <returns>filename of the reconstituted release</returns>
        string SaveRelease(Guid rid, string savePath);
        /// <summary>
        /// It is recommended to group queries
        /// </summary>
        /// <returns></returns>
        IList FindLinkBrokenDocuments();

        /// <summary>
        /// count all the documents which have at least one release incompletely read
        /// </summary>
        /// <returns></returns>
        int CountIncomplete();
        /// <summary>
        /// ids of the releases incompletely read
        /// </summary>
        /// <returns></returns>
        IList<Guid> IncompleteReleaseId();
        /// <summary>
        /// find releases of a document
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        IList<IRelease> FindReleases(IDocument doc, int version);
    }
    // END_LINT_OK
}
