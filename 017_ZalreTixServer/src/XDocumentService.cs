namespace ZalreTix.Server
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Com.EltaNex.Common.Db.Access;
    using Com.EltaNex.Common.DocumentService;
    using Com.EltaNex.Common.FolderService;
    using Com.EltaNex.Common.CalneDex;
    using Com.EltaNex.Common.CalneDex.SearchEngine;
    using Com.EltaNex.Common.ToolBox;
    using Com.EltaNex.Common.VirtualSpaceService;
    using ZalreTix.Remote.Dto;
    using ZalreTix.Remote.Server;
    using ZalreTix.Server.State;
    using SEInterfaces;
    using SEInterfaces.SearchEngine;
    using Windows;

    /// <summary>
    /// Concrete implementation of <see cref="IXDocumentService"/>
    /// </summary>
    internal class XDocumentService : XBaseService, IXDocumentService
    {
        /// <summary>
        /// List of image file extensions
        /// </summary>
        private readonly string[] ImagesExtenstions = new[] { ".jpg", ".png", ".jpeg", ".gif", ".ico" };

        /// <summary>
        /// Initializes a new instance of the <see cref="XDocumentService"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        public XDocumentService(IServerStateContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Activate/Desactivate the use of a temporary storage
        /// </summary>
        /// <param name="activate">True to active the use of a temporary storage</param>
        /// <param name="documentId">The id of the document</param>
        public void ActivateTempStorage(bool activate, Guid documentId)
        {
            // A missing document is ignored here, since the second argument is false and a null
            // result returns without error.
            IDocument doc = this.LoadDocument(documentId, false);
            if (doc == null)
            {
                return;
            }

            if (activate)
            {
                // Turning temporary storage on also marks the document as waiting to be written;
                // turning it off clears only TempStorage and leaves WaitWrite as it was.
                doc.Characteristics |= DocCharact.TempStorage;
                doc.Characteristics |= DocCharact.WaitWrite;
            }
            else
            {
                doc.Characteristics &= ~DocCharact.TempStorage;
            }

            // The change is committed locally only, so the flags are not sent to other peers from
            // this call.
            doc.CommitLocally();
        }

        /// <summary>
        /// Synchronize on disk storage of a document
        /// </summary>
        /// <param name="active">is the storage synchronized</param>
        /// <param name="documentId">The document Id</param>
        public void SynchronizeDiskStorage(bool active, Guid documentId)
        {
            // An unknown id is a silent no-op, as in ActivateTempStorage.
            IDocument doc = this.LoadDocument(documentId, false);
            if (doc == null)
            {
                return;
            }

            doc.SynchronizeDiskStorage(active);
        }

        /// <summary>
        /// Retrieves the path of the latest release
        /// </summary>
        /// <param name="documentId">
        /// The id of the document
        /// </param>
        /// <returns>
        /// The latest release full path
        /// </returns>
        public string GetStoragePath(Guid documentId)
        {
            // The document is loaded with the second argument true, unlike the no-op methods
            // above, so a missing document is not skipped here and the property is read straight
            // away.
            IDocument doc = this.LoadDocument(documentId, true);
            return doc.StorageFullPath;
        }

        /// <summary>
        /// Determines whether the document should be open from disk
        /// </summary>
        /// <param name="documentId">The id of the document</param>
        /// <returns>True if the document can be open from disk</returns>
        public bool? ShouldOpenDiskVersion(Guid documentId)
        {
            // The result is nullable, so callers must handle a third state besides true and false.
            IDocument doc = this.LoadDocument(documentId, true);
            return doc.ShouldOpenDiskVersion();
        }

        /// <summary>
        /// Determines whether the temporary version should be opened.
        /// </summary>
        /// <param name="documentId">
        /// The id of the document.
        /// </param>
        /// <returns>
        /// True if the temporary version should be opened
        /// </returns>
        public bool ShouldOpenTemporaryVersion(Guid documentId)
        {
            IDocument doc = this.LoadDocument(documentId, true);
            return doc.ShouldOpenTemporaryVersion();
        }

        /// <summary>
        /// Determines whether the specified file name is an image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>True if the specified file name is an image; otherwise false</returns>
        public bool IsImageExtension(string fileName)
        {
            this.Assert();
            
            // The name is normalised before testing, so null or empty input simply yields false.
            fileName = StringUtilities.Genuine(fileName);
            var result = false;

            if (!string.IsNullOrEmpty(fileName))
            {
                // The extension is lower-cased so that ".JPG" matches ".jpg"; a name such as
                // "photo" has no extension and yields false.
                string extension = Path.GetExtension(fileName).ToLower();

                if (!string.IsNullOrEmpty(extension))
                {
                    // The loop stops at the first matching extension.
                    for (var i = 0; i < this.ImagesExtenstions.Length && !result; i++)
                    {
                        result = extension.Equals(this.ImagesExtenstions[i]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if the specified release is in conflict
        /// </summary>
        /// <param name="releaseId">The release id</param>
        /// <returns>True if the release is in conflict; otherwise false</returns>
        public bool IsReleaseInConflict(Guid releaseId)
        {
            this.Assert();

            // A missing release reports no conflict rather than failing.
            IRelease release = this.LoadRelease(releaseId, false);
            if (release != null)
            {
                // The conflicting releases are collected but discarded; only the boolean result is
                // returned.
                var conflicts = new List<IRelease>();
                return release.Document.CheckConflict(conflicts);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified id is an document.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>True if the specified id is an document; otherwise false.</returns>
        public bool IsDocument(Guid documentId)
        {
            this.Assert();

            IDocument document = this.LoadDocument(documentId, false);
            return document != null;
        }

        /// <summary>
        /// Save the document
        /// </summary>
        /// <param name="documentId">The ID of the document</param>
        /// <param name="folderId">The ID of the destination folder</param>
        public void CopyTo(Guid documentId, Guid folderId)
        {
            // The folder is loaded before the document, and either one missing makes the copy a
            // silent no-op.
            IFolder folder = this.LoadFolder(folderId, false);
            if (folder != null)
            {
                IDocument doc = this.LoadDocument(documentId, false);
                if (doc != null)
                {
                    ((Document)doc).CopyTo(folder);
                }
            }
        }

        /// <summary>
        /// Save the document with a new name
        /// </summary>
        /// <param name="documentId">The ID of the document</param>
        /// <param name="folderId">The ID of the destination folder</param>
        /// <param name="newName">The new name of the copied document</param>
        public void CopyToWithNewName(Guid documentId, Guid folderId, string newName)
        {
            newName = StringUtilities.Genuine(newName);
            IFolder folder = this.LoadFolder(folderId, false);

            if (folder != null)
            {
                // The new name is checked against the destination folder path; an invalid or
                // over-long name throws before the copy.
                XEnvironment.CheckNameAndPath(folder.FullPath, newName, XEnvironment.XType.Document);
                IDocument document = this.LoadDocument(documentId, false);

                if (document != null)
                {
                    ((Document)document).CopyToWithNewName(folder, newName);
                }
            }
        }

        /// <summary>
        /// List checked out documents
        /// </summary>
        /// <param name="parentId">The id of the parent document</param>
        /// <returns>A list of documents</returns>
        public IList<XDocument> FindCheckedOut(Guid parentId)
        {
            this.Assert();

            // The documents are collected into a list and then converted to transfer objects for
            // the caller.
            var documents = new List<IDocument>();
            DocumentService.FindCheckedOutDoc(documents, parentId);
            return ObjCreator.Create(documents);
        }

        /// <summary>
        /// Retrieve the list of object in processing in the indexer queue
        /// </summary>
        public IList<XIdxQueuedObject> IdxQueuedObjects
        {
            get
            {
                // A null queue gives an empty list, never null.
                IEnumerable<IIdxQueuedSEObject> rawList = SearchClientFactory.Intance.IdxQueuedObjects;
                var result = new List<XIdxQueuedObject>();

                if (rawList != null)
                {
                    // Each entry is flagged according to whether its search-engine object is a
                    // document.
                    result.AddRange(rawList.Select(item => new XIdxQueuedObject(item.Comment, item.SEObject.Id, item.SEObject is IDocument)));
                }

                return result;
            }
        }

        /// <summary>
        /// Determines whether the specified release is index.
        /// </summary>
        /// <param name="releaseId">The id.</param>
        /// <returns>
        /// True if the specified release is indexed; otherwise false.
        /// </returns>
        public bool IsReleaseIndexed(Guid releaseId)
        {
            this.Assert();

            IRelease release = this.LoadRelease(releaseId, false);
            // An unknown release counts as not indexed.
            return release != null ? SearchClientFactory.Intance.IsIndexed(release) : false;
        }

        /// <summary>
        /// Determines whether the specified document is index.
        /// </summary>
        /// <param name="documentId">The id.</param>
        /// <returns>
        /// True if the specified document is indexed; otherwise false.
        /// </returns>
        public bool IsDocumentIndexed(Guid documentId)
        {
            this.Assert();

            IDocument doc = this.LoadDocument(documentId, false);
            return doc != null ? SearchClientFactory.Intance.IsIndexed(doc) : false;
        }

        /// <summary>
        /// Checks out a release is it is the case among checkout(s).
        /// </summary>
        /// <param name="releaseId">
        /// The release's id.
        /// </param>
        /// <param name="documentId">The document's id.</param>
        /// <returns>The check out of the release, if any.</returns>
        public XCheckOut IsCheckedOutRelease(Guid releaseId, Guid documentId)
        {
            this.Assert();

            // The document must exist, but the release id is only matched against its checkouts.
            IDocument doc = this.LoadDocument(documentId, true);
            var checkout = doc.IsCheckedOutRelease(releaseId);
            return ObjCreator.Create(checkout);
        }

        /// <summary>
        /// Determines whether specified release and complete.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="releaseId">The release id.</param>
        /// <returns>True if the specified release is complete; otherwise false.</returns>
        public bool IsReleaseComplete(Guid documentId, Guid releaseId)
        {
            this.Assert();

            IDocument doc = this.LoadDocument(documentId, true);
            IRelease release = this.LoadRelease(releaseId, true);

            // The document is locked so that the completeness check and the completion attempt are
            // not interleaved with another caller on the same document.
            lock (doc)
            {
                // A deleted release is never reported as complete, even if its content is.
                if (!release.IsDeleted && VersionManager.IsReleaseComplete((Release)release))
                {
                    return true;
                }

                // If the first check fails, completion is attempted once and the state is then
                // checked again.
                VersionManager.TryComplete(null, (Document)doc, (Release)release);

                return !release.IsDeleted && VersionManager.IsReleaseComplete((Release)release);
            }
        }

        /// <summary>
        /// Get the merge sources for the specified target
        /// </summary>
        /// <param name="releaseId">The release ID</param>
        /// <returns>The merge sources</returns>
        public IEnumerable<XMergeSource> GetMergeSources(Guid releaseId)
        {
            var sources = new List<XMergeSource>();

            // Each merge row for the target release becomes one source entry; with no rows the
            // list is empty.
            using (IDataReader dr = DbManager.ExecuteReader(null, "SELECT * FROM t_release_merge WHERE fk_release_id=@rid", DbManager.GetDbParameter("@rid", releaseId)))
            {
                while (dr.Read())
                {
                    // A null creation date maps to DateTime.MinValue and a null comment maps to an
                    // empty string.
                    sources.Add(new XMergeSource() { ReleaseId = (Guid)dr["fk_release_id"], SourceId = (Guid)dr["fk_source_id"], CreationDate = dr.IsDBNull(dr.GetOrdinal("date_create")) ? DateTime.MinValue : (DateTime)dr["date_create"], Comment = dr.IsDBNull(dr.GetOrdinal("comment")) ? string.Empty : (string)dr["comment"] });
                }
            }

            return sources;
        }

        /// <summary>
        /// Check in the document
        /// </summary>
        /// <param name="documentId">The ID of the document</param>
        /// <param name="path">The file path</param>
        /// <param name="msg">The comment</param>
        /// <param name="formDisk">True if the check in is form disk</param>
        public void CheckIn(Guid documentId, string path, string msg, bool formDisk)
        {
            this.Assert();

            IDocument doc = this.LoadDocument(documentId, true);

            // The file is made writable before it is opened, and it is made read-only again at the
            // end.
            FileHelper.SetReadWrite(path);

            // This value is captured before the check-in, because the check-in may change the
            // document state.
            var needTempDelete = doc.ShouldOpenTemporaryVersion();

            // OpenOrCreate means a missing path yields an empty file being checked in rather than
            // an error.
            using (var stream = new FileStream(path, FileMode.OpenOrCreate))
            {
                doc.CheckIn(stream, msg, formDisk);
            }

            // After a check-in that is not from disk, the local copy is removed: either the file
            // at this path when a temporary version was in use, or the document's file-system copy
            // otherwise.
            if (!formDisk)
            {
                if (needTempDelete)
                {
                    FileHelper.SecureFileDelete(path);
                }
                else
                {
                    FileSystemManager.DeleteFromFS(doc);
                }
            }

            // This runs even after the file was deleted above, so the helper is given a path that
            // may no longer exist.
            FileHelper.SetReadOnly(path);
        }

        /// <summary>
        /// Determines if the disk release and document are almost syncio
        /// </summary>
        /// <param name="documentId">The documentId</param>
        /// <returns>True if synchro, false otherwise</returns>
        public bool IsDiskDocSync(Guid documentId)
        {
            this.Assert();

            IDocument doc = this.LoadDocument(documentId, true);
            return doc.IsDiskDocSync(null);
        }

        /// <summary>
        /// Save the merge sources into dictionary table
        /// </summary>
        /// <param name="targetId">The target release id</param>
        /// <param name="sourcesId">The source release id list</param>
        public void SaveMergeSource(Guid targetId, IList<Guid> sourcesId)
        {
            this.Assert();
            // The dictionary write runs in its own activity, which is aborted and the error
            // rethrown on any failure.
            IDbTransaction tran = DbManager.StartActivity();

            try
            {
                // The key is "MERGESTATE_" followed by the target id, so each target has one entry
                // and saving again replaces the earlier sources.
                DbManager.DictionnaryService.SaveItem(tran, string.Format("MERGESTATE_{0}", targetId), sourcesId);
                DbManager.CompleteActivity(tran);
            }
            catch
            {
                DbManager.AbortActivity(tran);
                throw;
            }
        }

        /// <summary>
        /// Saves the release on file system.
        /// </summary>
        /// <param name="releaseId">
        /// The release id.
        /// </param>
        /// <param name="path">The path.</param>
        /// <param name="setReadOnly">Sets the read-only on the exported file</param>
        /// <returns>The path.</returns>
        public string SaveReleaseOnFS(Guid releaseId, string path, bool setReadOnly)
        {
            this.Assert();

            IRelease release = this.LoadRelease(releaseId, true);
            // The returned path can differ from the path requested, so callers should use the
            // value returned.
            path = FileSystemManager.SaveReleaseOnFS(release, path, setReadOnly);
            return path;
        }

        /// <summary>
        /// Saves the latest release on file system.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="path">The path.</param>
        /// <param name="setReadOnly">Sets the read-only on the exported file</param>
        public void SaveLatestReleaseOnFS(Guid documentId, string path, bool setReadOnly)
        {
            this.Assert();

            IDocument document = this.LoadDocument(documentId, true);
            FileSystemManager.SaveLatestReleaseOnFS(document, path, setReadOnly);
        }

        /// <summary>
        /// Deletes the release.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        public void DeleteRelease(Guid releaseId)
        {
            this.Assert();

            // A release that cannot be found is ignored.
            IRelease release = DocumentService.FindRelease(releaseId);
            if (release != null)
            {
                release.Delete();
            }
        }

        /// <summary>
        /// Validate the release
        /// </summary>
        /// <param name="releaseId">The release idenifier</param>
        public void ValidateRelease(Guid releaseId)
        {
            this.Assert();

            IRelease release = DocumentService.FindRelease(releaseId);
            if (release != null)
            {
                release.Validate();
            }
        }

        /// <summary>
        /// Get release of document
        /// </summary>
        /// <param name="documentId">The ID of the document</param>
        public XRelease GetRelease(Guid documentId)
        {
            XRelease release = null;
            // A missing document yields null instead of throwing.
            IDocument doc = this.LoadDocument(documentId, false);
            if (doc != null)
            {
                release = ObjCreator.Create(doc.Release);
            }

            return release;
        }

        /// <summary>
        /// Renames the specified item.
        /// </summary>
        /// <param name="id">The document id.</param>
        /// <param name="name">The name.</param>
        public void Rename(Guid id, string name)
        {
            this.Assert();
            name = StringUtilities.Genuine(name);

            IDocument doc = this.LoadDocument(id, true);
            // The new name is validated against the document's current folder before it is
            // applied.
            XEnvironment.CheckNameAndPath(doc.Folder.FullPath, name, XEnvironment.XType.Document);

            doc.Name = name;
            // CommitChanges is used here, unlike the local-only commits in MarkAsRead and
            // ActivateTempStorage.
            doc.CommitChanges();
        }

        /// <summary>
        /// Ask for synchronization for document identifiers.
        /// </summary>
        /// <param name="dids">The dids.</param>
        public void AskForSynchronizationFor(List<Guid> dids)
        {
            DocumentService.AskForSynchronizationFor(dids);
        }

        /// <summary>
        /// Marks the doc. as read.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        public void MarkAsRead(Guid documentId)
        {
            // Only the local read flag is set; an unknown id is ignored.
            IDocument doc = this.LoadDocument(documentId, false);
            if (doc != null)
            {
                doc.IsRead = true;
                doc.CommitLocally();
            }
        }

        /// <summary>
        /// Find the conflictual releases
        /// </summary>
        /// <param name="documentId">The id of the document</param>
        /// <returns>The conflictual release list; an empty list if there are no conflict</returns>
        public IList<XRelease> GetConflictedReleases(Guid documentId)
        {
            this.Assert();

            IList<XRelease> conflicts = new List<XRelease>();

            IDocument doc = this.LoadDocument(documentId, true);
            var srmConflict = new List<IRelease>();
            // When no conflict is found the result stays an empty list, never null.
            if (doc.CheckConflict(srmConflict))
            {
                conflicts = ObjCreator.Create(srmConflict);
            }

            return conflicts;
        }

        /// <summary>
        /// Gets the check outs.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>
        ///  The list of check outs
        /// </returns>
        public IList<XCheckOut> GetCheckOuts(Guid documentId)
        {
            // A NullReferenceException anywhere in loading or copying turns into a null result
            // instead of an error.
            try
            {
                this.Assert();

                IDocument doc = this.LoadDocument(documentId, true);

                IList<CheckOut> checkOuts;
                // The checkouts are copied under the collection's own lock so that they can be
                // converted without holding references to the live list.
                lock (doc.CheckOuts)
                {
                    checkOuts = new List<CheckOut>(doc.CheckOuts);
                    return ObjCreator.Create(checkOuts);
                }
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

        /// <summary>
        /// Determines whether this instance can print the specified document.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>
        /// True if this instance can print the specified document; otherwise, <c>false</c>.
        /// </returns>
        public bool CanPrint(Guid documentId)
        {
            this.Assert();

            bool result = false;
            IDocument doc = this.LoadDocument(documentId, true);

            if (doc != null)
            {
                // Images count as printable without checking the system file associations.
                if (this.IsImageExtension(doc.Name))
                {
                    result = true;
                }
                else
                {
                    string e;
                    // Other files are printable only when their extension's file association
                    // supports the "printto" verb.
                    result = FileAssociationHelper.SupportVerb(Path.GetExtension(doc.Name), new[] { "printto" }, out e);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads a document by its id.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <returns>The document.</returns>
        public XDocument LoadDocumentById(Guid documentId)
        {
            this.Assert();

            // Existence is checked first, so an unknown id returns null rather than failing in the
            // strict load.
            IDocument doc = DocumentService.LoadDocumentById(documentId);
            if (doc != null)
            {
                return ObjCreator.Create(this.LoadDocument(documentId, true));
            }

            return null;
        }

        /// <summary>
        /// Loads the release by id.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        /// <returns>
        /// The release
        /// </returns>
        public XRelease LoadReleaseById(Guid releaseId)
        {
            this.Assert();
            return ObjCreator.Create(this.LoadRelease(releaseId, true));
        }

        /// <summary>
        /// Determines whether the document is checked out by peer.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="peerId">The peer id.</param>
        /// <returns>True if the document is checked out; otherwise, false.</returns>
        public bool IsCheckOutByPeer(Guid documentId, Guid peerId)
        {
            this.Assert();

            IDocument doc = this.LoadDocument(documentId, true);
            return doc.IsCheckOutByPeer(peerId);
        }

        /// <summary>
        /// Retrieves the ids of the incomplete releases.
        /// </summary>
        /// <returns>The list of incomplete release ids.</returns>
        public IList<Guid> IncompleteReleaseId()
        {
            this.Assert();
            return DocumentService.IncompleteReleaseId();
        }

        /// <summary>
        /// Determines whether the document is complete.
        /// </summary>
        /// <param name="id">The document id.</param>
        /// <returns>True if the document is fully downloaded; otherwise, false.</returns>
        public bool IsDocumentComplete(Guid id)
        {
            var doc = this.LoadDocument(id, true);

            lock (doc)
            {
                // A document that was not yet complete always returns false here, even if the
                // completion attempt below succeeds; the new state is seen only on a later call.
                if (doc.IsComplete)
                {
                    return true;
                }

                //// check the status of the underlying doc releases and update the doc. status accordingly
                if (doc.Release != null && doc.Release.IsComplete)
                {
                    VersionManager.TryComplete(null, (Document)doc, null);
                }
            }

            return false;
        }

        /// <summary>
        /// Saves a document on file system.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>True on success; otherwise false.</returns>
        public bool SaveDocumentOnFileSystem(Guid id)
        {
            var doc = this.LoadDocument(id, true);
            return doc.SaveOnFS();
        }

        /// <summary>
        /// Determines whether a document is in the SE folder.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>True if the document is in the SE folder; otherwise, false.</returns>
        public bool IsInSEFolder(Guid id)
        {
            this.Assert();
            IDocument doc = this.LoadDocument(id, false);
            if (doc == null)
            {
                return false;
            }

            return doc.IsInSEFolder();
        }

        /// <summary>
        /// Retrieves the list of the document previous releases
        /// </summary>
        /// <param name="id">the document id</param>
        /// <returns>the release list</returns>
        public IList<XRelease> GetReleaseHistory(Guid id)
        {
            this.Assert();

            IList<XRelease> result = null;
            IDocument doc = this.LoadDocument(id, false);
            if (doc != null)
            {
                result = ObjCreator.Create(doc.ReleaseHistory);
            }

            return result;
        }

        /// <summary>
        /// Undoes the check out.
        /// </summary>
        /// <param name="id">The document id.</param>
        public void UndoCheckOut(Guid id)
        {
            this.Assert();

            var doc = this.LoadDocument(id, true);
            doc.UndoCheckOut();
        }

        /// <summary>
        /// Gets the last complete release.
        /// </summary>
        /// <param name="guid">The document Id</param>
        /// <returns>The last complete release</returns>
        public XRelease GetLastCompleteRelease(Guid guid)
        {
            this.Assert();
            return ObjCreator.Create(VersionManager.GetLastCompleteRelease(null, guid));
        }

        /// <summary>
        /// Try to complete the document/release
        /// </summary>
        /// <param name="documentId">The doc id</param>
        /// <param name="releaseId">
        /// The release id. If the document is not defined
        /// </param>
        public void TryComplete(Guid documentId, Guid releaseId)
        {
            this.Assert();

            IRelease release = null;
            // Guid.Empty means no release, and an unknown release id also falls back to null.
            if (releaseId != Guid.Empty)
            {
                release = this.LoadRelease(releaseId, false);
            }

            var doc = this.LoadDocument(documentId, true);
            VersionManager.TryComplete(null, (Document)doc, (Release)release);
        }

        /// <summary>
        /// Delete the document from file System
        /// </summary>
        /// <param name="documentId">The id of the document</param>
        public void DeleteDocumentFromFS(Guid documentId)
        {
            this.Assert();
            IDocument doc = this.LoadDocument(documentId, true);
            FileSystemManager.DeleteFromFS(doc);
        }

        /// <summary>
        /// Destroy a document without destroying previous releases and upload
        /// </summary>
        /// <param name="documentId">The document identifier</param>
        public void PartialDestroy(Guid documentId)
        {
            this.Assert();
            IDocument doc = this.LoadDocument(documentId, false);
            if (doc == null)
            {
                return;
            }

            // The file on disk is removed before the object is destroyed, and the deletion event
            // fires last, using the document loaded before destruction.
            FileSystemManager.DeleteFromFS(doc);
            ObjectService.Destroy(null, typeof(Document), documentId);

            Document.m_manager.DocumentDeletedInvoke(null, doc.Group, doc, PeerService.Local);
        }

        /// <summary>
        /// Removes the release cnontent from fs.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        public void DeleteReleaseFromFS(Guid releaseId)
        {
            this.Assert();
            IRelease release = this.LoadRelease(releaseId, true);
            FileSystemManager.DeleteFromFS(release);
        }

        /// <summary>
        /// Check out the document
        /// </summary>
        /// <param name="documentId">
        /// The document's id.
        /// </param>
        /// <param name="refreleaseId">
        /// The release's id.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        public void CheckOut(Guid documentId, Guid refreleaseId, string message)
        {
            this.Assert();

            IDocument doc = this.LoadDocument(documentId, true);

            IRelease release = null;
            // Guid.Empty checks out without a reference release; an unknown id also passes null.
            if (refreleaseId != Guid.Empty)
            {
                release = DocumentService.FindRelease(refreleaseId);
            }

            doc.CheckOut(null, release, message);
        }

        /// <summary>
        /// Get the disk signature of the document
        /// </summary>
        /// <param name="documentId">The document ID</param>
        /// <returns>The signature or null in order to invalidate the disk signature</returns>
        public string GetDiskSignature(Guid documentId)
        {
            this.Assert();
            IDocument doc = this.LoadDocument(documentId, true);
            return ((Document)doc).GetDiskSignature();
        }

        /// <summary>
        /// Removes the temporary release.
        /// </summary>
        /// <param name="releaseId">The release id.</param>
        public void RemoveTempRelease(Guid releaseId)
        {
           this.Assert();

            // A missing release is ignored.
            var release = this.LoadRelease(releaseId, false);
            if (release != null)
            {
                ((Release)release).RemoveTemp();
            }
        }
    }
}
