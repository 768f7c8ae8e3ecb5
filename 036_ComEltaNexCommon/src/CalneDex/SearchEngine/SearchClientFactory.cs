/*
 * Maps documents and releases from the document service to indexable records of the DrareNor
 * search library, writes them through a lazily created indexer, and runs queries against that
 * index. IndexDocument and IndexRelease build keyword and text fields named by GetFieldName. When
 * the text extractor supports the file's extension, they save the content to a temp file. They
 * then call Index, which writes the record, updates the object's indexed characteristics, raises
 * ObjectIndexed and has the subclass delete its working files. Delete reverses the characteristics
 * for a removed key. ISearchInitializable.Initialize sets the index and temp directories that the
 * indexing, cleanup and size code read. Subclasses supply queueing, pausing and file cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;

using Com.EltaNex.Common.CalneDex;
using SEInterfaces;
using SEInterfaces.SearchEngine;
using DrareNor.Search.BelveDor;

using Com.EltaNex.Common.Configuration;

using DrareNor.Search;
using DrareNor.Search.Core;
using DrareNor.Search.Index;
using DrareNor.Search.TextMining;

using DrareNorIndexable = DrareNor.Search.Index.IIndexable;
using DrareNorIndexer = DrareNor.Search.Index.IIndexer;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.PeerService;
using System.Threading;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using v2src = Com.EltaNex.Common.CalneDex.SearchEngine.v2;

namespace Com.EltaNex.Common.CalneDex.SearchEngine
{
    /// <summary>
    /// Abstract base for the search client. It holds the shared indexer, configuration and events,
    /// while the abstract members at the end supply the queue-driven indexing and deletion. The
    /// static Intance property hands out one shared engine.
    /// </summary>
    public abstract class SearchClientFactory : ISESearchClient, IDisposable, IInitializable, ISearchInitializable
    {
        private bool m_autoIndexing;
        private bool m_enabled;
        private Color m_color;
        /// <summary>
        /// Set by ISearchInitializable.Initialize and reset to empty if initialization fails.
        /// DeleteWorkingFile only deletes files whose path starts with this directory.
        /// </summary>
        private string m_indexDirectory;
        /// <summary>
        /// The "temp" subfolder of the index directory, where document and release content is saved
        /// before text extraction.
        /// </summary>
        private string m_tempDirectory;
        /// <summary>
        /// Created on first use by the Indexer property, never directly.
        /// </summary>
        private IIndexer m_indexer;

        /// <summary>
        /// Supplies the CoreFactory and ITextExtractor used to build indexers, indexables and
        /// queries.
        /// </summary>
        private readonly SearchConfigReader m_configReader;
        /// <summary>
        /// Backs all the configuration members (keys, values, BeginInit/EndInit, Name); its
        /// PropertyChanged events are re-raised by this object.
        /// </summary>
        private readonly IndexingConfig m_indexingConfig;

        /// <summary>
        /// Set once by Activate; a later Activate call does not replace a value already held.
        /// </summary>
        private IDocumentService m_ds;
        private IPeerService m_ps;

        protected IDocumentService DocumentService { get { return m_ds; } }
        protected IPeerService PeerService { get { return m_ps; } }

        public string TempDirectory { get { return m_tempDirectory; } }
        protected CoreFactory Factory { get { return m_configReader.Factory; } }

        protected ITextExtractor TextExtractor { get { return m_configReader.TextExtractor; } }


        /// <summary>
        /// Shared client returned by Intance and created on its first read.
        /// </summary>
        private static ISESearchClient instance;

        public static ISESearchClient Intance
        {
            get
            {
                // The lock makes concurrent first reads create a single SearchEngineImp rather
                // than one per thread.
                lock (typeof(SearchClientFactory))
                {
                    if (instance == null)
                        instance = new v2src.SearchEngineImp();
                    return instance;
                }
            }
        }

        /// <summary>
        /// The indexing configuration is created and hooked before the config reader. Until
        /// m_configReader is set, Factory and TextExtractor cannot be used.
        /// </summary>
        public SearchClientFactory()
        {
            m_indexingConfig = new IndexingConfig(this);
            m_indexingConfig.PropertyChanged += new EventHandler<PropertyChangeEventArgs>(m_indexingConfig_PropertyChanged);
            m_configReader = new SearchConfigReader();
        }

        /// <summary>
        /// Forwards configuration changes with this client as sender and the original event args,
        /// so listeners subscribe here rather than to the config object.
        /// </summary>
        void m_indexingConfig_PropertyChanged(object sender, PropertyChangeEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        #region protected

        /// <summary>
        /// Creates the indexer from the factory on first access and subscribes DataIndexed and
        /// Deleted once, at creation. Every index, delete and query path goes through this
        /// property.
        /// </summary>
        protected IIndexer Indexer
        {
            get
            {
                if (m_indexer == null)
                {
                    m_indexer = Factory.CreateIndexer();
                    m_indexer.DataIndexed += new EventHandler<IndexedArgs>(Indexer_DataIndexed);
                    m_indexer.Deleted += new EventHandler(m_indexer_Deleted);
                }
                return m_indexer;
            }
        }

        /// <summary>
        /// Resolves the indexable's id and type back to a stored object and reports an error for
        /// it. Scope is a flag set: TraceError writes to Trace even for a null indexable. Notify or
        /// LogInFile raise IndexNotify only when the object is a document or release. For example,
        /// LogScope.Notify alone gives no trace output and an IndexNotifyArgs with its log-in-file
        /// flag false.
        /// </summary>
        private void LogError(string message, IIndexable indexable, LogScope scope)
        {
            if ((scope & LogScope.TraceError) == LogScope.TraceError)
                Trace.WriteLine(String.Format("<SE.EN> Error : {0}\n Indexable = {1}", message, (indexable == null ? "null" : indexable.ToString())));
            Guid objectId;
            IFSObject objNotified;
            if (GetIndexableSEData(indexable, out objectId, out objNotified))
            {
                if ((scope & LogScope.Notify) == LogScope.Notify || (scope & LogScope.LogInFile) == LogScope.LogInFile)
                {
                    if (objNotified is IDocument || objNotified is IRelease)
                    {
                        IndexNotifyArgs itiNotifyArgs = new IndexNotifyArgs(message, objNotified, ((scope & LogScope.LogInFile) == LogScope.LogInFile));
                        OnIndexNotify(itiNotifyArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Raises IndexNotify synchronously on the caller's thread.
        /// </summary>
        protected void OnIndexNotify(IndexNotifyArgs args)
        {
            if (IndexNotify != null) IndexNotify(this, args);
        }

        /// <summary>
        /// Reads the Object_Id field, drops the type prefix up to the first underscore and parses
        /// the rest as a Guid; for example "&lt;type&gt;_&lt;guid&gt;" yields "&lt;guid&gt;". The
        /// type field is compared with the decimal string of the enum value. Returns true for any
        /// non-null indexable whose id parses, even when seObject stays null because the type is
        /// neither Document nor Release or the object is not found.
        /// </summary>
        private static bool GetIndexableSEData(IIndexable indexable, out Guid objectId, out IFSObject seObject)
        {
            bool result = false;
            objectId = Guid.Empty;
            seObject = null;
            if (indexable != null)
            {
                string oid = indexable.GetFieldValue(GetFieldName(SearchFieldEnum.Object_Id));
                string soid = oid;
                // The prefix is stripped only when the underscore is after the first character, so
                // an id starting with "_" is parsed whole.
                if (oid.IndexOf("_") > 0)
                    soid = soid.Substring(oid.IndexOf("_") + 1);
                objectId = new Guid(soid);
                string ot = indexable.GetFieldValue(GetFieldName(SearchFieldEnum.Object_Type));
                if (ot == ((int)SEObjectTypes.Document).ToString())
                {
                    seObject = Document.m_manager.LoadDocumentById(objectId);
                }
                else if (ot == ((int)SEObjectTypes.Release).ToString())
                    seObject = Document.m_manager.FindRelease(objectId);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Raises Changed synchronously; CompactIndex uses it directly, the indexer's Deleted event
        /// calls it asynchronously.
        /// </summary>
        protected void OnChanged(EventArgs args)
        {
            if (Changed != null)
                Changed(this, args);
        }

        /// <summary>
        /// Virtual so subclasses can extend the ObjectIndexed notification raised after indexing
        /// and deletion.
        /// </summary>
        protected virtual void OnObjectIndexed(SEIndexedArgs args)
        {
            if (ObjectIndexed != null)
                ObjectIndexed(this, args);
        }

        /// <summary>
        /// Runs OnChanged through delegate BeginInvoke on a thread-pool thread, so the indexer's
        /// delete call does not wait for Changed handlers.
        /// </summary>
        private void m_indexer_Deleted(object sender, EventArgs e)
        {
            Action<EventArgs> del = OnChanged;
            del.BeginInvoke(e, null, null);
        }

        // SearchFieldEnum -> String
        internal static string GetFieldName(SearchFieldEnum field)
        {
            // These strings are the field names written into index records and used in queries,
            // sorting and id lookups. A renamed field no longer matches records already in the
            // index.
            switch (field)
            {
                case SearchFieldEnum.Object_Type: return "object_type";
                case SearchFieldEnum.Author: return "author";
                case SearchFieldEnum.Creation_Date: return "creation_date";
                case SearchFieldEnum.Document_Id: return "document_id";
                case SearchFieldEnum.Group_Id: return "group_id";
                case SearchFieldEnum.Release_Id: return "release_id";
                case SearchFieldEnum.Version: return "version";
                case SearchFieldEnum.Name: return "name";
                case SearchFieldEnum.Object_Id: return "id";
                case SearchFieldEnum.Comment: return "comment";
                default: return "content"; // for default is Search.content
            }
        }

        /// <summary>
        /// Handles the indexer's DataIndexed event by resolving the record's type and id to a
        /// document or release and raising ObjectIndexed asynchronously. Records with a missing or
        /// non-numeric type field, a missing id field or an unknown type are ignored.
        /// </summary>
        private void Indexer_DataIndexed(object sender, IndexedArgs e)
        {
            IField objectTypeField = e.Indexable.GetField(GetFieldName(SearchFieldEnum.Object_Type));
            if (objectTypeField != null)
            {
                int objType;
                if (Int32.TryParse(objectTypeField.StringValue, out objType))
                {
                    try
                    {
                        IField objIdField = e.Indexable.GetField(GetFieldName(SearchFieldEnum.Object_Id));
                        if (objIdField != null)
                        {
                            string objIdVal = objIdField.StringValue;
                            // Unlike GetIndexableSEData, this also strips a prefix when the
                            // underscore is the first character.
                            if (objIdVal.IndexOf('_') > -1)
                            {
                                objIdVal = objIdVal.Substring(objIdVal.IndexOf('_') + 1);
                            }
                            Guid objGUID = new Guid(objIdVal);
                            SEObjectTypes wSEObjType = (SEObjectTypes)objType;

                            ISEObject objectIndexed = null;

                            if (wSEObjType == SEObjectTypes.Document)
                                objectIndexed = Document.m_manager.LoadDocumentById(objGUID);
                            else if (wSEObjType == SEObjectTypes.Release)
                                objectIndexed = Document.m_manager.FindRelease(objGUID);

                            if (objectIndexed != null)
                            {
                                Action<SEIndexedArgs> del = OnObjectIndexed;
                                del.BeginInvoke(new SEIndexedArgs(objectIndexed), null, null);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while parsing the Guid or loading the object is only traced;
                        // the event is not raised.
                        Trace.WriteLine(String.Format("<SE.EN> Error : {0} is not a valid object type", ex));
                    }
                }
            }
        }

        /// <summary>
        /// Writes one indexable to the index, keyed by the Object_Id field name and its prefixed
        /// value. On success it marks the stored document or release as indexed, commits it locally
        /// and raises ObjectIndexed. A non-successful result throws with the localized
        /// LastIndexMessage. The finally block hands the indexable to DeleteWorkingFiles whether
        /// indexing succeeded or threw, so temp content files do not outlive the call.
        /// </summary>
        protected void Index(IIndexable indexable)
        {
            if (indexable != null)
            {
                try
                {
                    Guid objectId;
                    IFSObject objNotified;
                    if (GetIndexableSEData(indexable, out objectId, out objNotified))
                    {
                        IndexOperationResult result = Indexer.Index(GetFieldName(SearchFieldEnum.Object_Id), indexable.GetFieldValue(GetFieldName(SearchFieldEnum.Object_Id)), indexable);
                        if (result == IndexOperationResult.Successful)
                        {
                            // Both flags are cleared before setting them again, so a full reindex
                            // of a previously partial document drops Partial. A record carrying a
                            // "partialIndex" field gets DSIndexed plus Partial, otherwise
                            // DSIndexed alone.
                            if (objNotified is IDocument)
                            {
                                ((IDocument)objNotified).Characteristics &= (~(DocCharact.DSIndexed | DocCharact.Partial));
                                DocCharact docType = DocCharact.DSIndexed;
                                if (indexable.GetField("partialIndex") != null)
                                    docType |= DocCharact.Partial;
                                ((IDocument)objNotified).Characteristics |= docType;
                                ((IDocument)objNotified).CommitLocally();
                            }
                            else if (objNotified is IRelease)
                            {
                                ((IRelease)objNotified).Characteristics &= (~(RelCharact.DSContainer | RelCharact.DSContained));
                                // Releases follow the same scheme with their own flags:
                                // DSContainer always, plus DSContained when the record has a
                                // "partialIndex" field.
                                RelCharact relType = RelCharact.DSContainer;
                                if (indexable.GetField("partialIndex") != null)
                                    relType |= RelCharact.DSContained;
                                ((IRelease)objNotified).Characteristics |= relType;
                                Document.m_manager.CommitLocally((IRelease)objNotified);
                            }
                            // objNotified is null for other object types or when the object was
                            // not found; the record is still written but no event is raised.
                            if (objNotified != null)
                                OnObjectIndexed(new SEIndexedArgs(objNotified, false));
                        }
                        else
                        {
                            // IndexDocument and IndexRelease catch this, log it through LogError
                            // with Notify scope, and rethrow it to their callers.
                            throw new Exception(LocalizedString.Get(Indexer.LastIndexMessage));
                        }
                    }
                }
                finally
                {
                    DeleteWorkingFiles(indexable);
                }
            }
        }

        /// <summary>
        /// Subclasses delete the temp files tied to an indexable, typically through
        /// DeleteWorkingFile.
        /// </summary>
        protected abstract void DeleteWorkingFiles(IIndexable indexable);

        /// <summary>
        /// Deletes a file only if it exists, its path is rooted and it starts with the index
        /// directory, compared case-insensitively. The temp folder is inside the index directory,
        /// so content files saved during indexing qualify. The read-only attribute is cleared first
        /// so File.Delete does not refuse it. Every exception is swallowed, so cleanup never stops
        /// the caller.
        /// </summary>
        protected void DeleteWorkingFile(string f)
        {
            try
            {
                if (File.Exists(f))
                {
                    if (Path.IsPathRooted(f) && f.StartsWith(m_indexDirectory, StringComparison.InvariantCultureIgnoreCase))
                    {
                        FileHelper.SetReadWrite(f);
                        File.Delete(f);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes index records whose KeyName field equals KeyValue. Unless the atom is
        /// DestroyOnly, it strips the prefix from a key such as "&lt;type&gt;_&lt;guid&gt;", clears
        /// the indexed flags of the stored document or release, commits it locally and raises
        /// ObjectIndexed with the deleted flag set. With DestroyOnly only the index is touched.
        /// </summary>
        protected void Delete(DeleteAtom atom)
        {
            if (atom != null)
            {
                int resultAtom = Indexer.Delete(atom.KeyName, atom.KeyValue);
                //handle characteristics
                if (!atom.DestroyOnly)
                {
                    string objIdVal = atom.KeyValue;
                    if (objIdVal.IndexOf("_") > 0)
                        objIdVal = objIdVal.Substring(objIdVal.IndexOf("_") + 1);
                    Guid objGUID = new Guid(objIdVal);
                    ISEObject objDeleted = null;

                    //update characteristics && notify deletion
                    if (atom.ObjectType == SEObjectTypes.Document)
                    {
                        IDocument objDoc = Document.m_manager.LoadDocumentById(objGUID);
                        if (objDoc != null)
                        {
                            objDoc.Characteristics &= (~(DocCharact.DSIndexed | DocCharact.Partial));
                            objDoc.CommitLocally();
                            objDeleted = objDoc;
                        }
                    }
                    else if (atom.ObjectType == SEObjectTypes.Release)
                    {
                        IRelease objRel = Document.m_manager.FindRelease(objGUID);
                        if (objRel != null)
                        {
                            objRel.Characteristics &= (~(RelCharact.DSContainer | RelCharact.DSContained));
                            Document.m_manager.CommitLocally(objRel);
                            objDeleted = objRel;
                        }
                    }
                    if (objDeleted != null)
                        OnObjectIndexed(new SEIndexedArgs(objDeleted, true));
                }
            }
        }

        /// <summary>
        /// Builds and indexes a record for the current state of a document. Returns false without
        /// indexing when the document is missing or deleted. Otherwise returns true, or logs and
        /// rethrows any failure, so callers see either true, false or an exception.
        /// </summary>
        protected bool IndexDocument(Guid did)
        {
            IDocument doc = DocumentService.LoadDocumentById(did);
            if (doc == null || doc.IsDeleted)
                return false;
            bool indexed;
            DrareNorIndexable indexable = null;
            try
            {
                indexable = Factory.CreateIndexable();

                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Object_Type), ((int)SEObjectTypes.Document).ToString());
                // Documents store their Version in the version field; releases store their
                // Sequence there, so queries and sorting treat both alike.
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Version), doc.Version, 4);
                // The extractor is attached only for supported extensions. Otherwise no content
                // file is written and only the metadata fields are indexed.
                if (TextExtractor.SupportExtension(Path.GetExtension(doc.Name)))
                    indexable.TextExtractor = TextExtractor;
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Creation_Date), doc.DateUpdate);
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Document_Id), doc.Id.ToString());
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Group_Id), doc.Group.Id.ToString());
                // The comment field is added only when the document has a current release.
                if (doc.Release != null)
                    indexable.AddText(GetFieldName(SearchFieldEnum.Comment), doc.Release.Comment);
                if (doc.Author != null)
                    indexable.AddKeyword(GetFieldName(SearchFieldEnum.Author), doc.ModifierId.ToString());
                // The Object_Id value is the type-prefixed id built by GetId, the same form
                // IsIndexed and Delete look up.
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Object_Id), GetId(doc.Id, SEObjectTypes.Document));
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Name), doc.Name);
                if (indexable.TextExtractor != null)
                {
                    // Temp file name is the prefixed id, an underscore and the document name, for
                    // example "<type>_<guid>_report.pdf", which keeps names of different objects
                    // apart.
                    string file = Path.Combine(m_tempDirectory, indexable.GetFieldValue(GetFieldName(SearchFieldEnum.Object_Id)) + "_" + doc.Name);
                    doc.SaveRelease(doc.Release, file);
                    indexable.FilePath = file;
                }
                Index(indexable);
                indexed = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("<SE.EN> IDX FAILED : {0}", ex));
                // Errors are reported against the indexable only if it was created, because
                // LogError resolves the object from its fields.
                if (indexable != null)
                    LogError(ex.Message, indexable, LogScope.Notify);
                throw;
            }
            return indexed;
        }

        /// <summary>
        /// Release counterpart of IndexDocument, with the same false, true or rethrow results. It
        /// writes a release id field, and saves content with FileSystemManager.SaveReleaseOnFS when
        /// the extension is supported.
        /// </summary>
        protected bool IndexRelease(Guid rid)
        {
            IRelease release = DocumentService.FindRelease(rid);
            if (release == null || release.IsDeleted)
                return false;
            bool indexed;
            DrareNorIndexable indexable = null;
            try
            {
                indexable = Factory.CreateIndexable();

                // The path is computed up front but a file is written to it only when an extractor
                // is attached below.
                string file = Path.Combine(TempDirectory, GetId(release.Id, SEObjectTypes.Release) + "_" + release.Name);

                if (TextExtractor.SupportExtension(Path.GetExtension(release.Name)))
                    indexable.TextExtractor = TextExtractor;

                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Release_Id), release.Id.ToString());
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Object_Id), GetId(release.Id, SEObjectTypes.Release));
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Object_Type), ((int)SEObjectTypes.Release).ToString());
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Creation_Date), release.DateCreate);
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Version), release.Sequence, 4);
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Document_Id), release.DocumentId.ToString());
                indexable.AddKeyword(GetFieldName(SearchFieldEnum.Group_Id), release.MyGroup.Id.ToString());
                // Unlike documents, the release comment is always added; author is added only when
                // the release has one.
                indexable.AddText(GetFieldName(SearchFieldEnum.Comment), release.Comment);
                if (release.Author != null)
                    indexable.AddKeyword(GetFieldName(SearchFieldEnum.Author), release.Author.Id.ToString());
                if (indexable.TextExtractor != null)
                {
                    FileSystemManager.SaveReleaseOnFS(release, file, true);
                    indexable.FilePath = file;
                }
                Index(indexable);
                indexed = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("<SE.EN> IDX FAILED : {0}", ex));
                if (indexable != null)
                    LogError(ex.Message, indexable, LogScope.Notify);
                throw;
            }
            return indexed;
        }

        #endregion

        /// <summary>
        /// Calls to this method are removed from the build unless the SEARCH_DEBUG symbol is
        /// defined, so its arguments cost nothing otherwise.
        /// </summary>
        [System.Diagnostics.Conditional("SEARCH_DEBUG")]
        private static void Log(string msg, params object[] args)
        {
            Trace.WriteLine(string.Format(msg, args));
        }

        #region instance

        /// <summary>
        /// Stores the peer and document services on the first call that supplies them, then runs
        /// the subclass Activate. Calling again does not replace services already held.
        /// </summary>
        public void Activate(IPeerService peerService, IDocumentService docService)
        {
            if (m_ps == null)
                m_ps = peerService;

            if (m_ds == null)
                m_ds = docService;

            Activate();
        }

        /// <summary>
        /// Unwraps the ISearchQuery inside the SE query and runs it with the UniversalLatin
        /// language. The returned pager wraps the result reader and should be disposed by the
        /// caller, as IsIndexed does.
        /// </summary>
        public ISESearchPager ExecuteQuery(ISESearchQuery query)
        {
            if (query == null)
                throw new ArgumentNullException("query", "the parameter 'query' is null");
            ISearchQuery rawQuery = query.RawQuery as ISearchQuery;
            if (rawQuery == null)
                throw new Exception("The rawQuery must implement ISearchQuery interface");
            IResultReader reader = Indexer.Find(rawQuery, Language.UniversalLatin);
            SESearchPager pager = new SESearchPager(reader);
            return pager;
        }

        /// <summary>
        /// Combines several queries with one clause and sorts results by document id, then object
        /// type, then version. The clause is matched case-insensitively: "OR" gives Or, "not" gives
        /// Not, and any other non-empty text, such as "xyz", falls back to And.
        /// </summary>
        public ISESearchPager ExecuteQuery(ISESearchQuery[] queries, string clause)
        {
            if (String.IsNullOrEmpty(clause))
                throw new ArgumentNullException("clause", "The parameter 'clause' is null");
            if (queries == null)
                throw new ArgumentNullException("queries", "The parameter 'queries' is null");
            if (queries.Length == 0)
                throw new ArgumentOutOfRangeException("queries", queries, "The parameters 'queries' is empty");
            ISearchQuery[] rawQueries = new ISearchQuery[queries.Length];
            for (int i = 0; i < queries.Length; i++)
            {
                // Each element's RawQuery must be an ISearchQuery; the first failing index is
                // named in the exception.
                rawQueries[i] = queries[i].RawQuery as ISearchQuery;
                if (rawQueries[i] == null)
                    throw new Exception("The rawQuery of element " + i + " must implement ISearchQuery interface");
            }
            QueryClause opClause = QueryClause.And;
            if (clause.Equals(QueryClause.Or.ToString(), StringComparison.InvariantCultureIgnoreCase))
                opClause = QueryClause.Or;
            else if (clause.Equals(QueryClause.Not.ToString(), StringComparison.InvariantCultureIgnoreCase))
                opClause = QueryClause.Not;
            SortingField[] sortFields = new SortingField[]{
                new SortingField(GetFieldName(SearchFieldEnum.Document_Id),false),
                new SortingField(GetFieldName(SearchFieldEnum.Object_Type),false),
                new SortingField(GetFieldName(SearchFieldEnum.Version),true)
            };
            IResultReader reader = Indexer.Find(rawQueries, Language.UniversalLatin, opClause, sortFields);
            SESearchPager pager = new SESearchPager(reader);
            return pager;
        }

        /// <summary>
        /// Wraps a factory-made query so callers build criteria through ISESearchQuery.
        /// </summary>
        public ISESearchQuery CreateQuery()
        {
            return new SESearchQuery(Factory.CreateQuery());
        }

        public bool IsIndexed(IDocument document)
        {
            return IsIndexed(document.Id, SEObjectTypes.Document);
        }

        public bool IsIndexed(IRelease release)
        {
            return IsIndexed(release.Id, SEObjectTypes.Release);
        }

        /// <summary>
        /// Runs an exact match on the type-prefixed id and reports whether any record matches. The
        /// pager is disposed in finally even when query creation or execution throws.
        /// </summary>
        private bool IsIndexed(Guid id, SEObjectTypes objType)
        {
            int count;
            ISESearchPager pager = null;
            try
            {
                ISESearchQuery query = CreateQuery();
                query.AddCriteria(SearchFieldEnum.Object_Id, GetId(id, objType), SearchType.Exact);
                pager = ExecuteQuery(query);
                count = pager.Count;
            }
            finally
            {
                if (pager != null)
                    pager.Dispose();
            }
            return count > 0;
        }

        /// <summary>
        /// Builds the index key for an object: documents and releases get their type prefix, any
        /// other object gets its bare Guid string.
        /// </summary>
        internal static string GetId(ISEObject obj)
        {
            if (obj is IDocument)
                return GetId(obj.Id, SEObjectTypes.Document);
            else if (obj is IRelease)
                return GetId(obj.Id, SEObjectTypes.Release);
            return obj.Id.ToString();
        }

        internal static string GetId(Guid id, SEObjectTypes objType)
        {
            return GetId(id.ToString(), objType);
        }

        /// <summary>
        /// Key form is the integer value of the object type, an underscore and the id, for example
        /// "&lt;(int)SEObjectTypes.Release&gt;_&lt;guid&gt;". GetIndexableSEData,
        /// Indexer_DataIndexed and Delete strip this prefix to recover the Guid.
        /// </summary>
        internal static string GetId(string id, SEObjectTypes objType)
        {
            return (int)objType + "_" + id;
        }

        #endregion instance

        #region Public

        /// <summary>
        /// Optimizes the index, then raises Changed synchronously once optimization returns.
        /// </summary>
        public void CompactIndex()
        {
            Indexer.OptimizeIndex();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Sums the sizes of every file under the index directory, including the temp folder. Any
        /// error, such as a missing directory or an empty path before initialization, yields 0
        /// instead of throwing.
        /// </summary>
        public long IndexTotalSize
        {
            get
            {
                long totalSize = 0;
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(IndexDirectoy);
                    FileInfo[] fileInfoList = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
                    foreach (FileInfo fileInfo in fileInfoList)
                        totalSize += fileInfo.Length;
                }
                catch
                {
                    totalSize = 0;
                }
                return totalSize;
            }
        }

        public string IndexDirectoy { get { return m_indexDirectory; } }

        public bool AutoIndexing { get { return m_autoIndexing; } set { m_autoIndexing = value; } }

        /// <summary>
        /// Each assignment calls Resume or Pause, even when the value is unchanged.
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                m_enabled = value;
                if (value)
                    Resume();
                else
                    Pause();
            }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public Color NonIndexColor { get { return m_color; } set { m_color = value; } }

        #endregion

        #region Private

        /// <summary>
        /// Set to 1 by Initialize and back to 0 if initialization fails; changed only through
        /// Interlocked calls.
        /// </summary>
        private int m_initialized = 0;

        #endregion

        #region IConfigurable Members

        public event EventHandler<PropertyChangeEventArgs> PropertyChanged;

        public List<string> GetPropertyKeys()
        {
            return m_indexingConfig.GetPropertyKeys();
        }

        public string GetValue(string key)
        {
            return m_indexingConfig.GetValue(key);
        }

        public void SetValue(string key, string value)
        {
            m_indexingConfig.SetValue(key, value);
        }

        /// <summary>
        /// Every configuration key is reported as persistent.
        /// </summary>
        public bool IsPersistent(string key)
        {
            return true;
        }

        /// <summary>
        /// BeginInit and EndInit are forwarded so batched configuration changes are handled by the
        /// config object.
        /// </summary>
        public void BeginInit()
        {
            m_indexingConfig.BeginInit();
        }

        public void EndInit()
        {
            m_indexingConfig.EndInit();
        }

        #endregion

        #region IInitializable Members
        public List<IInitializable> GetIInitializableList()
        {
            return m_indexingConfig.GetIInitializableList();
        }

        public string Name
        {
            get { return m_indexingConfig.Name; }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Subclasses release their own resources; this base holds the indexer but does not dispose
        /// it.
        /// </summary>
        public abstract void Dispose();

        #endregion

        public event EventHandler<SEIndexedArgs> ObjectIndexed;
        public event EventHandler Changed;

        public event EventHandler<IndexNotifyArgs> IndexNotify;

        /// <summary>
        /// Queue-driven members implemented by subclasses, which call the protected IndexDocument,
        /// IndexRelease, Delete and DeleteWorkingFiles helpers.
        /// </summary>
        public abstract IEnumerable<IIdxQueuedSEObject> IdxQueuedObjects { get; }
        public abstract void Index(IRelease release);
        public abstract void NotifyRelease(Guid rid);
        public abstract void NotifyDocument(Guid did);
        public abstract void Index(IDocument document);
        public abstract void DeleteDocument(Guid documentId);
        public abstract void DeleteRelease(Guid releaseId);
        protected abstract void Activate();
        public abstract int RemainingCount { get; }
        public abstract int DeletingCount { get; }
        protected abstract void Pause();
        protected abstract void Resume();

        public abstract void DeleteGroup(Guid gid);
        public abstract void DestroyDocument(Guid documentId);

        /// <summary>
        /// Rejects a null or empty path. The CompareExchange lets exactly one caller run the setup,
        /// and later or concurrent calls return without effect. Setup creates the index directory
        /// and its "temp" subfolder and points the indexer at the directory. It then releases a
        /// leftover index lock and runs the subclass Initialize.
        /// </summary>
        void ISearchInitializable.Initialize(string indexDirectory)
        {
            if (String.IsNullOrEmpty(indexDirectory))
                throw new ArgumentNullException("indexDirectory");
            if (Interlocked.CompareExchange(ref m_initialized, 1, 0) == 0)
            {
                try
                {
                    m_indexDirectory = indexDirectory;
                    if (!Directory.Exists(m_indexDirectory))
                        Directory.CreateDirectory(m_indexDirectory);
                    m_tempDirectory = Path.Combine(m_indexDirectory, "temp");
                    if (!Directory.Exists(m_tempDirectory))
                        Directory.CreateDirectory(m_tempDirectory);
                    // This is usually the first access of the Indexer property, so the indexer and
                    // its event handlers are created here.
                    Indexer.IndexDirectory = m_indexDirectory;
                    if (Indexer.IsLocked)
                        Indexer.UnLock();
                    Initialize();
                }
                catch (Exception)
                {
                    // On any failure the directory is cleared and the flag reset to 0, so a later
                    // call can retry before the exception is rethrown.
                    m_indexDirectory = String.Empty;
                    Interlocked.Exchange(ref m_initialized, 0);
                    throw;
                }
            }
        }

        protected abstract void Initialize();

        public bool Initialized
        {
            get { return m_initialized == 1; }
        }

        /// <summary>
        /// Bit flags combined with |: a scope of TraceError | Notify (value 5) both traces and
        /// notifies.
        /// </summary>
        private enum LogScope
        {
            TraceError = 1,
            LogInFile = 2,
            Notify = 4,
        }
    }
}
