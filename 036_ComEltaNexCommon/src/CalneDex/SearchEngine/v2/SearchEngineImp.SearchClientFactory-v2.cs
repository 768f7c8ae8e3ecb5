/*
 * Connects an in-memory indexing queue to the search index and a persistent indexing table. The
 * public index and delete calls first record each item in IndexingTable and then put it on the
 * queue. The queue raises ItemToIndexAvailable or ItemToRemove, and the handlers here index a
 * document or release, or turn a removal into DeleteAtom deletions. Initialize clears temporary
 * files and reloads pending table rows into the queue. Activate starts the queue, Pause and Resume
 * act only after Activate, and Dispose stops the queue a single time.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using DrareNor.Search;
using DrareNor.Search.Index;
using SEInterfaces.SearchEngine;
using DrareNor.Search.BelveDor;

namespace Com.EltaNex.Common.CalneDex.SearchEngine.v2
{
    /// <summary>
    /// Exposes search engine's factory accessors
    /// </summary>
    internal class SearchEngineImp: SearchClientFactory
    {
        #region Fields

        /// <summary>
        /// Created in the constructor with this instance as owner; its two events drive every index
        /// write and delete made by this class.
        /// </summary>
        private readonly IndexingQueue m_indexingQueue;
        /// <summary>
        /// Set by Activate; until then Pause and Resume do nothing, so the queue cannot be started
        /// before activation.
        /// </summary>
        private bool m_activated = false;
        /// <summary>
        /// Stays 0 until the first Dispose; the Interlocked exchange to 1 makes the queue stop
        /// exactly once, even if Dispose and the finalizer both run.
        /// </summary>
        private int m_disposed = 0;

        #endregion

        #region Constructor

        public SearchEngineImp()
        {
            // Both handlers are attached here, before Initialize or any public call can enqueue an
            // item.
            m_indexingQueue = new IndexingQueue(this);
            m_indexingQueue.ItemToIndexAvailable += m_indexingQueue_ItemToIndexAvailable;
            m_indexingQueue.ItemToRemove += new EventHandler<IndexingQueue.ItemToIndexAvailableArgs>(m_indexingQueue_ItemToRemove);
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Return remaining objects to index
        /// </summary>
        public override int RemainingCount
        {
            get
            {
                return m_indexingQueue.InsertCount;
            }
        }

        /// <summary>
        /// Return remaining objects to delete
        /// </summary>
        public override int DeletingCount
        {
            get
            {
                return m_indexingQueue.DeleteCount;
            }
        }

        /// <summary>
        /// Return queued objects with their comment
        /// </summary>
        public override IEnumerable<IIdxQueuedSEObject> IdxQueuedObjects
        {
            get
            {
                // Filters rows on action value 3; the query takes no parameters, so an empty
                // parameter array is passed.
                using (IDataReader reader = DbManager.ExecuteReader(null, "SELECT * FROM t_indexing_queue WHERE action = 3", new IDbDataParameter[0]))
                {
                    // This is a lazy iterator: the query runs on the first MoveNext, and the
                    // reader stays open until enumeration ends or the enumerator is disposed.
                    while (reader.Read())
                    {
                        Com.EltaNex.Common.VirtualSpaceService.ISEObject obj = null;
                        Guid id = (Guid)reader["fk_id"];
                        // The stored type is read as Int16 before being cast to the enum.
                        SEObjectTypes objectType = (SEObjectTypes)Convert.ToInt16(reader["otype"]);

                        if (objectType == SEObjectTypes.Document)
                            obj = DocumentService.LoadDocumentById(id);
                        else if (objectType == SEObjectTypes.Release)
                            obj = DocumentService.FindRelease(id);

                        // Rows of other types, such as Group, and objects that fail to load are
                        // skipped without error.
                        if (obj == null)
                            continue;

                        // A NULL comment becomes an empty string.
                        string comment = reader.IsDBNull(reader.GetOrdinal("comment")) ? string.Empty : (string)reader["comment"];
                        yield return new IdxQueuedSEObject(obj, comment);
                    }
                }
            }
        }

        #endregion

        #region Private interface
        /// <summary>
        /// Update the database when an item was removed from the delete queue
        /// </summary>
        private void m_indexingQueue_ItemToRemove(object sender, IndexingQueue.ItemToIndexAvailableArgs e)
        {
            // While the engine is disabled, removal events are ignored and nothing is deleted from
            // the index.
            if (Enabled)
            {
                DeleteAtom[] atoms = null;

                // Destroy marks each atom for removal from the base, while Delete does not; groups
                // are always enqueued with Destroy.
                bool toRemoveFromBase = e.IndexingItem.Action == IndexingAction.Destroy;

                switch(e.IndexingItem.ObjectType)
                {
                    case SEObjectTypes.Document:
                        // A document removes its own entry by its composite id, and also every
                        // release entry whose DocumentId field equals the document's Guid string.
                        atoms = new DeleteAtom[]
                        {
                            new DeleteAtom(SearchClientFactory.GetFieldName(SearchFieldEnum.Id), SearchClientFactory.GetId(e.IndexingItem.Id, SEObjectTypes.Document), SEObjectTypes.Document, toRemoveFromBase),
                            new DeleteAtom(SearchClientFactory.GetFieldName(SearchFieldEnum.DocumentId), e.IndexingItem.Id.ToString(), SEObjectTypes.Release, toRemoveFromBase)
                        };
                        break;

                    case SEObjectTypes.Release:
                        atoms = new DeleteAtom[]
                        {
                            new DeleteAtom(SearchClientFactory.GetFieldName(SearchFieldEnum.Id), SearchClientFactory.GetId(e.IndexingItem.Id, SEObjectTypes.Release), SEObjectTypes.Release, toRemoveFromBase)
                        };
                        break;

                    case SEObjectTypes.Group:
                        // A group removes every document entry whose GroupId field equals the
                        // group's Guid string.
                        atoms = new DeleteAtom[]
                        {
                            new DeleteAtom(SearchClientFactory.GetFieldName(SearchFieldEnum.GroupId), e.IndexingItem.Id.ToString(), SEObjectTypes.Document, toRemoveFromBase)
                        };
                        break;                        
                }

                // Object types with no case leave atoms null, so nothing is deleted for them.
                if (atoms != null)
                {
                    foreach (DeleteAtom atom in atoms)
                    {
                        Delete(atom);
                    }
                }
            }
        }

        private void m_indexingQueue_ItemToIndexAvailable(object sender, IndexingQueue.ItemToIndexAvailableArgs e)
        {
            //Indexing objects MUST NOT throw exception : canceling events will mess with indexing queue
            try
            {
                // When disabled, every item is cancelled; when enabled, types other than Document
                // and Release leave Cancel unchanged.
                if (Enabled)
                {
                    switch (e.IndexingItem.ObjectType)
                    {
                        case SEObjectTypes.Document:
                            // Cancel mirrors a false return from the indexing call, so the queue
                            // treats that item as not indexed.
                            e.Cancel = !IndexDocument(e.IndexingItem.Id);
                            break;
                        case SEObjectTypes.Release:
                            e.Cancel = !IndexRelease(e.IndexingItem.Id);
                            break;
                    }
                }
                else
                    e.Cancel = true;
            }
            catch (Exception ex)
            {
                // The exception text is kept on the event args so the queue can record why the
                // item failed.
                e.Message = ex.Message;
                e.Cancel = true;
            }
        }

        protected override void DeleteWorkingFiles(IIndexable indexable)
        {
            if (indexable != null)
            {
                // Only the indexable's own FilePath is removed, through the base
                // DeleteWorkingFile.
                string[] workingFilePaths = new string[]{ indexable.FilePath };

                Array.ForEach<string>(workingFilePaths, DeleteWorkingFile);
            }
        }

        ~SearchEngineImp()
        {
            // The finalizer path still stops the queue, through Dispose(false).
            Dispose(false);
        }
        #endregion

        #region IHandleIndexing implementation

        public override void Index(Common.DocumentService.IRelease release)
        {
            // The table row is written before enqueueing, so LoadNonIndexedItems can requeue the
            // item after a restart.
            NotifyRelease(release.Id);
            m_indexingQueue.EnqueueAdd(release.Id, SEObjectTypes.Release);
        }

        public override void Index (Common.DocumentService.IDocument document)
        {
            NotifyDocument(document.Id);
            m_indexingQueue.EnqueueAdd(document.Id, SEObjectTypes.Document);
        }

        public override void DestroyDocument(Guid documentId)
        {
            // Recording the delete first lets LoadNonDeletedItems replay it if the queue never
            // processes it.
            IndexingTable.Insert(documentId, SEObjectTypes.Document, IndexingAction.Destroy);
            m_indexingQueue.EnqueueDel(documentId, SEObjectTypes.Document, IndexingAction.Destroy);
        }

        public override void DeleteDocument(Guid documentId)
        {
            IndexingTable.Insert(documentId, SEObjectTypes.Document, IndexingAction.Delete);
            m_indexingQueue.EnqueueDel(documentId, SEObjectTypes.Document, IndexingAction.Delete);
        }

        public override void DeleteRelease(Guid releaseId)
        {
            IndexingTable.Insert(releaseId, SEObjectTypes.Release, IndexingAction.Delete);
            m_indexingQueue.EnqueueDel(releaseId, SEObjectTypes.Release, IndexingAction.Delete);
        }

        public override void DeleteGroup(Guid gid)
        {
            IndexingTable.Insert(gid, SEObjectTypes.Group, IndexingAction.Destroy);

            m_indexingQueue.EnqueueDel(gid, SEObjectTypes.Group, IndexingAction.Destroy);
        }

        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (System.Threading.Interlocked.CompareExchange(ref m_disposed, 1, 0) == 0)
            {
                if (disposing)
                {
                }

                // Runs on both the Dispose and the finalizer paths, guarded by m_disposed.
                m_indexingQueue.Stop();
            }
        }

        private void RemoveTempFiles()
        {
            try
            {
                // A failure to list the directory is swallowed, and so is each per-file failure,
                // so one undeletable file does not stop the others.
                string[] files = Directory.GetFiles(base.TempDirectory);

                Array.ForEach<string>(files, delegate(string file)
                {
                    try { Com.EltaNex.Common.ToolBox.FileHelper.SecureFileDelete(file); }
                    catch { }
                });
            }
            catch { }
        }

        protected override void Initialize()
        {
            // Order matters: temporary files are cleared, then TransfertNonIndexed runs, then
            // pending adds and deletes are reloaded, so the traced InsertCount includes the
            // reloaded items.
            RemoveTempFiles();

            IndexingTable.TransfertNonIndexed();
            LoadNonIndexedItems();
            LoadNonDeletedItems();
            Trace.WriteLine(String.Format("{0} items to index", m_indexingQueue.InsertCount));
        }

        internal void LoadNonDeletedItems()
        {
            foreach (IndexingItem item in IndexingTable.NonDeletedItems)
                m_indexingQueue.EnqueueDel(item.Id, item.ObjectType, item.Action);
        }
        internal void LoadNonIndexedItems()
        {
            foreach (IndexingItem item in IndexingTable.NonIndexedItems)
            {
                m_indexingQueue.EnqueueAdd(item.Id, item.ObjectType);
            }
        }

        protected override void Activate()
        {
            // The queue starts only when Enabled, but m_activated is set either way, so a later
            // Resume starts it regardless of Enabled.
            if (Enabled)
                m_indexingQueue.Start();
            m_activated = true;
        }

        protected override void Pause()
        {
            // Before Activate has run, a pause request is ignored.
            if (m_activated)
                m_indexingQueue.Pause();
        }

        protected override void Resume()
        {
            if (m_activated)
                m_indexingQueue.Start();
        }

        public override void NotifyRelease(Guid rid)
        {
            // Only records the release in the table with the Indexing action; it does not enqueue
            // anything, unlike Index.
            IndexingTable.Insert(rid, SEObjectTypes.Release, IndexingAction.Indexing);
        }

        public override void NotifyDocument(Guid did)
        {
            IndexingTable.Insert(did, SEObjectTypes.Document, IndexingAction.Indexing);
        }

        #endregion
    }
}
