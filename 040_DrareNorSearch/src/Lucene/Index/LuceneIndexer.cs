using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Analysis.Snowball;
using FSDirectory = Lucene.Net.Store.FSDirectory;
using LuceneVersion = Lucene.Net.Util.LuceneVersion;
using DrareNor.Search.Core;
using DrareNor.Search.Index;
using DrareNor.Search.Lucene.Analysis;
using DrareNor.Search.Utils;
using Com.EltaNex.Common.ToolBox;

namespace DrareNor.Search.Lucene.Index
{
	/// <summary>
	/// Concrete implementation of IIndexer interface via
	/// a set of interactions with Apache Lucene lybrary.
	/// </summary>
	internal class LuceneIndexer : IIndexer
	{
		#region Private members
		/// <summary>
		/// When true, a file with no text reader fails indexing instead of being stored with its
		/// fields only.
		/// </summary>
		private bool extractorRequired = false;
		private string lastIndexMessage;
		/// <summary>
		/// 0 until the first check that the index exists, then 1; changed only through Interlocked.
		/// </summary>
		private int indexCreated = 0;
		private string indexDirectory = "Index";
		private readonly Analyzer analyzer;
		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the Indexer class with default index directory.
		/// </summary>
		public LuceneIndexer()
		{
			this.analyzer = new StandardLatinAnalyzer();
		}

		/// <summary>
		/// Initializes a new instance of the Indexer class with a specific index directory.
		/// </summary>
		/// <param name="indexDirectory">The directory where index files are saved.</param>
		public LuceneIndexer(string indexDirectory)
			: this()
		{
			this.IndexDirectory = indexDirectory;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Get or set a value indicating whether to signal an error
		/// if no attached file extractors are support the file's format
		/// </summary>
		/// <value>
		/// A value indicating whether to signal an error
		/// if no attached file extractors are support the file's format
		/// </value>
		public bool ExtractorRequired
		{
			get { return extractorRequired; }
			set { extractorRequired = value; }
		}

		#endregion

		#region IIndexer Members

		/// <summary>
		/// Occurs when the deletion operation is done
		/// </summary>
		public event EventHandler Deleted;

		/// <summary>
		/// Occurs when the indexing operation is done
		/// </summary>
		public event EventHandler<IndexedArgs> DataIndexed;


		/// <summary>
		/// Merge different segments of the index in one segment only :
		/// this is done to optimize the speed of the query.
		/// </summary>
		public void OptimizeIndex()
		{
			IndexWriter writer = null;
			// All index work in this process shares one lock object, so a writer, reader or
			// searcher never overlaps another from this class.
			lock (Lockers.Locker)
			{
				try
				{
					writer = OpenWriter(this.analyzer);
					writer.ForceMerge(1);
				}

				finally
				{
					Close(writer);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the index is locked.
		/// If locked you cannot index or delete anything. The index is locked when
		/// indexation is in progress.
		/// </summary>
		/// <value>true if locked, otherwise <c>false</c></value>
		public bool IsLocked
		{
			get
			{
				// This checks only for the lock file inside the directory; a lock held some other
				// way is not seen.
				return File.Exists(Path.Combine(IndexDirectory, "write.lock"));
			}
		}

		/// <summary>
		/// Unlock the index (if locked).
		/// </summary>
		public void UnLock()
		{
			lock (Lockers.Locker)
			{
				string writeLock = Path.Combine(this.IndexDirectory, "write.lock");
				if (File.Exists(writeLock))
				{
					// Delete failures, such as the file still being held open, are swallowed, so
					// the index may stay locked with no error.
					try
					{
						File.Delete(writeLock);
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Gets or sets the index directory where index files are saved.
		/// </summary>
		/// <value>The index document path.</value>
		public string IndexDirectory
		{
			get { return this.indexDirectory; }
			set
			{
				// Setting the directory also creates it, so a path that cannot be created throws
				// here.
				if (string.IsNullOrEmpty(value))
					throw new ArgumentNullException(
						"value",
						"Index directory cannot be null or empty");
				this.indexDirectory = value;
				if (!Directory.Exists(this.indexDirectory))
					Directory.CreateDirectory(this.indexDirectory);
			}
		}

		/// <summary>
		/// Get the last error occurred during a document indexing.
		/// </summary>
		/// <value>The last error that occurred.</value>
		public string LastIndexMessage
		{
			get { return lastIndexMessage; }
		}

		/// <summary>
		/// Add in the index an item (abstracted as an indexable item)
		/// </summary>
		/// <param name="indexable">The indexable object to index.</param>
		/// <returns>
		/// Returns whether the indexing proceeded as expected or an error.
		/// </returns>
		public IndexOperationResult Index(IIndexable indexable)
		{
			IndexOperationResult result = IndexOperationResult.Succeed;
			// The message is cleared at the start, so after a success it is empty and after a
			// failure it comes from this call.
			lastIndexMessage = string.Empty;
			if (indexable != null)
			{
				// Building the document may set the message and return null, such as when no
				// extractor fits the file or the format is corrupt.
				Document doc = CreateDocumentForIndex(indexable);
				if (doc != null)
				{
					lock (Lockers.Locker)
					{
						IndexWriter writer = null;
						try
						{
							writer = OpenWriter(this.analyzer);
							// The writer's own analyzer is the default Latin one; the document is
							// analyzed with the item's language instead.
							writer.AddDocument(doc, GetAnalyzer(indexable.Language));
						}
						finally
						{
							Close(writer);
						}
					}
				}
				else
				{
					result = IndexOperationResult.Failed;
				}
			}
			else
			{
				result = IndexOperationResult.Failed;
				lastIndexMessage = "The parameter indexable is null";
			}

			if (result == IndexOperationResult.Succeed)
				OnIndexed(new IndexedArgs(indexable));
			return result;
		}

		/// <summary>
		/// This is equivalent to invoke <see cref="Delete(string,string)"/>
		/// on <paramref name="keyName"/>, <paramref name="keyValue"/> following by
		/// <see cref="Index(IIndexable)"/> function in one call
		/// </summary>
		/// <param name="keyName">The key name.</param>
		/// <param name="keyValue">The key value.</param>
		/// <param name="indexable">The indexable object to index.</param>
		/// <returns>
		/// Returns whether the indexing proceeded as expected or an error.
		/// </returns>
		public IndexOperationResult Index(string keyName, string keyValue, IIndexable indexable)
		{
			IndexOperationResult result;
			// Holding the lock across delete and add means no other caller sees the item gone
			// between the two steps; re-entering the lock inside Index is allowed because Monitor
			// locks are reentrant.
			lock (Lockers.Locker)
			{
				lastIndexMessage = string.Empty;
				if (indexable != null)
				{
					// The delete count is ignored; indexing goes on even if nothing matched the
					// key.
					this.Delete(keyName, keyValue);
					result = Index(indexable);
				}
				else
				{
					result = IndexOperationResult.Failed;
					lastIndexMessage = "the parameter indexable is null";
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the documents count.
		/// </summary>
		public int DocumentsCount
		{
			get
			{
				AssumeIndexCreated();
				IndexReader reader = null;
				int count;
				lock (Lockers.Locker)
				{
					try
					{
						// The index was ensured to exist above, so a new directory reads as empty.
						reader = DirectoryReader.Open(FSDirectory.Open(IndexDirectory));
						count = reader.NumDocs;
					}
					finally
					{
						Close(reader);
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Find items in the index that match to the query containing
		/// </summary>
		/// <param name="query">The query to be tested.</param>
		/// <returns>
		/// IResultReader object with results.
		/// </returns>
		public IResultReader Find(ISearchQuery query, Language language)
		{
			// Opens and closes a writer once, so searching a fresh directory finds an empty index
			// rather than failing.
			AssumeIndexCreated();
			BooleanQuery bq = BuildQuery(query, language);
			return Find(bq);
		}

		/// <summary>
		/// Find items in the index that match multiple queries by query clause
		/// </summary>
		/// <param name="queries">The queries.</param>
		/// <param name="language">The language.</param>
		/// <param name="clause">The query clause.</param>
		/// <returns></returns>
		public IResultReader Find(ISearchQuery[] queries, Language language, QueryClause clause, SortingField[] sortingFields)
		{
			if (queries == null)
				throw new ArgumentNullException("queries", "'Queries' parameter is null");

			// An empty array is rejected, so the combined query always has at least one clause.
			if (queries.Length == 0)
				throw new ArgumentNullException("queries", "'Queries' parameter's length is empty");

			AssumeIndexCreated();

			BooleanQuery bq = new BooleanQuery();
			Occur occurRequest = Occur.MUST;

			// The same occur flag is used on every sub-query: AND gives MUST, OR gives SHOULD, NOT
			// gives MUST_NOT.
			if (clause == QueryClause.OR)
				occurRequest = Occur.SHOULD;
			else if (clause == QueryClause.NOT)
				occurRequest = Occur.MUST_NOT;

			BooleanQuery[] bqs = new BooleanQuery[queries.Length];

			for (int index = 0; index < queries.Length; index++)
			{
				bqs[index] = BuildQuery(queries[index], language);
				bq.Add(bqs[index], occurRequest);
			}

			LuceneResultReader result = null;
			if (bq.Clauses.Count > 0)
			{
				lock (Lockers.Locker)
				{
					IndexSearcher searcher = null;
					try
					{
						searcher = OpenSearcher();
						TopDocs hits;
						if (sortingFields == null || sortingFields.Length == 0)
							hits = Search(searcher, bq, Sort.RELEVANCE);
						else
						{
							SortField[] fieldsToSort = new SortField[sortingFields.Length];
							for (int i = 0; i < fieldsToSort.Length; i++)
							{
								// Each sort field compares the stored keyword text; the Reverse flag sets
								// descending order.
								fieldsToSort[i] = new SortField(sortingFields[i].FieldName, SortFieldType.STRING, sortingFields[i].Reverse);
							}
							hits = Search(searcher, bq, new Sort(fieldsToSort));
						}
						if (hits != null)
							result = new LuceneResultReader(searcher, hits);
					}
					catch (Exception)
					{
						// On any failure, such as sorting on a field that is missing, the search
						// is repeated by relevance only, without sorting.
						result = Find(bq);
					}
					finally
					{
						Close(searcher);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Delete all documents, that match the key value in the index.
		/// </summary>
		/// <remarks>
		/// It is not necessary that the key exists, also if you don't find 
		/// any documents matching the key, nothing happens.
		/// </remarks>
		/// <param name="name">The name of the key.</param>
		/// <param name="value">The value of the key.</param>
		/// <returns>
		/// number of document deleted.
		/// </returns>
		public int Delete(string name, string value)
		{
			AssumeIndexCreated();
			int result;
			lock (Lockers.Locker)
			{
				IndexWriter writer = null;
				try
				{
					Term term = new Term(name, value);
					writer = OpenWriter(this.analyzer);
					// Deletions go through the writer and are committed when it closes; the count is
					// of the documents the term matched before.
					int deleted;
					using (IndexReader reader = DirectoryReader.Open(writer, false))
						deleted = new IndexSearcher(reader).Search(new TermQuery(term), 1).TotalHits;
					writer.DeleteDocuments(term);
					if (deleted > 0)
						OnDeleted(EventArgs.Empty);
					result = deleted;
				}
				catch
				{
					if (writer != null)
						writer.Rollback();
					result = 0;
				}
				finally
				{
					Close(writer);
				}
			}
			return result;
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose the object, finalizing and releasing object's resources.
		/// </summary>
		/// <remarks>
		/// As there is no need of explicit disposition, the method does nothing
		/// </remarks>
		public void Dispose()
		{
		}
		#endregion

		#region Protected members
		/// <summary>
		/// Raises the <see cref="E:Deleted"/> event.
		/// </summary>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void OnDeleted(EventArgs args)
		{
			if (Deleted != null)
				Deleted(this, args);
		}

		/// <summary>
		/// Raises the <see cref="E:DataIndexed"/> event.
		/// </summary>
		/// <param name="args">The <see cref="IndexedArgs"/> instance containing the event data.</param>
		protected void OnIndexed(IndexedArgs args)
		{
			if (DataIndexed != null)
				DataIndexed(this, args);
		}
		#endregion

		#region Private members
		private IndexWriter OpenWriter(Analyzer analyzer)
		{
			return new IndexWriter(FSDirectory.Open(this.IndexDirectory), new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer));
		}

		private IndexSearcher OpenSearcher()
		{
			return new IndexSearcher(DirectoryReader.Open(FSDirectory.Open(this.IndexDirectory)));
		}

		/// <summary>
		/// All the hits, as the old Hits gave them (at least one slot, as Lucene asks).
		/// </summary>
		private static TopDocs Search(IndexSearcher searcher, Query query, Sort sort)
		{
			return searcher.Search(query, Math.Max(1, searcher.IndexReader.MaxDoc), sort);
		}

		private static void Close(IndexSearcher searcher)
		{
			try
			{
				if (searcher != null)
					searcher.IndexReader.Dispose();
			}
			catch
			{
			}
		}

		private static void Close(IndexWriter writer)
		{
			try
			{
				if (writer != null)
					writer.Dispose();
			}
			catch
			{
			}
		}

		private static void Close(IndexReader reader)
		{
			try
			{
				if (reader != null)
					reader.Dispose();
			}
			catch
			{
			}
		}

		private BooleanQuery BuildQuery(ISearchQuery query, Language language)
		{
			if (query == null)
				throw new ArgumentNullException("query", "Query parameter cannot be null");

			LuceneSearchQuery luceneQuery = query as LuceneSearchQuery;
			if (luceneQuery == null)
				throw new ArgumentException("The query is not a LuceneSearchQuery", "query");

			Analyzer toUse = GetAnalyzer(language);

			BooleanQuery bq = new BooleanQuery();
			Occur occurRequest = Occur.MUST;

			if (query.Clause == QueryClause.OR)
				occurRequest = Occur.SHOULD;
			else if (query.Clause == QueryClause.NOT)
				occurRequest = Occur.MUST_NOT;

			foreach (LuceneSearchQuery.Item innerQuery in luceneQuery.ContentQueryTerms)
			{
				// Each content term is parsed against its own field, with AND between the words in
				// it, so "a b" needs both words.
				QueryParser qp = new QueryParser(LuceneVersion.LUCENE_48, innerQuery.Name, toUse);
				qp.DefaultOperator = Operator.AND;
				Query q = qp.Parse(innerQuery.Value);
				bq.Add(q, occurRequest);
			}

			// Term queries are added as given, without the analyzer, so their values must match
			// the stored terms exactly.
			foreach (Query key in luceneQuery.TermQueries)
			{
				bq.Add(key, occurRequest);
			}
			return bq;
		}

		private void AssumeIndexCreated()
		{
			// Only the first caller runs the check; the flag is set before the writer opens, so if
			// that fails no later call tries again.
			if (Interlocked.CompareExchange(ref indexCreated, 1, 0) == 0)
			{
				lock (Lockers.Locker)
				{
					IndexWriter iw = null;
					try
					{
						// Opening the writer and closing it at once creates an empty index if none
						// is there.
						iw = OpenWriter(GetAnalyzer(Language.Neutral));
					}
					finally
					{
						Close(iw);
					}
				}
			}
		}

		private LuceneResultReader Find(BooleanQuery bq)
		{
			LuceneResultReader result = null;
			if (bq.Clauses.Count > 0)
			{
				lock (Lockers.Locker)
				{
					IndexSearcher searcher = null;
					try
					{
						searcher = OpenSearcher();
						TopDocs hits = Search(searcher, bq, Sort.RELEVANCE);
						result = new LuceneResultReader(searcher, hits);
					}
					finally
					{
						Close(searcher);
					}
				}
			}
			return result;
		}

		private Analyzer GetAnalyzer(Language language)
		{
			Analyzer toUse = analyzer;
			// A non-neutral language makes a new Snowball analyzer named after the enum's text, so
			// enum names must match Snowball stemmer names.
			if (language != Language.Neutral)
				toUse = new SnowballAnalyzer(LuceneVersion.LUCENE_48, language.ToString());
			return toUse;
		}

		private Document CreateDocumentForIndex(IIndexable indexable)
		{
			Document doc = new Document();
			if (!string.IsNullOrEmpty(indexable.FilePath) &&
				File.Exists(indexable.FilePath))
			{
				// The read-only flag is cleared on the source file before the text is read.
				FileHelper.SetReadWrite(indexable.FilePath);
				try
				{
					// TextReader is read once here and read again when the field is added, so the
					// property must return a usable reader on each call.
					TextReader tr = indexable.TextReader;
					if (tr != null)
						doc.Add(new Field("content", indexable.TextReader));
					else if (indexable.Type == IndexableType.File)
					{
						//file not been extracted: retry apriori in the future ext may be support
						indexable.AddKeyword("partialIndex", "1");
						if (ExtractorRequired)
						{
							lastIndexMessage = "Error.NoExtractor";
							return null;
						}
					}
				}
				catch (System.Runtime.InteropServices.COMException exc)
				{
					// This COM error code means the format is corrupt; any other COM error is
					// taken as no extractor for the file.
					if (exc.ErrorCode == unchecked((int)0x8004170C))
						lastIndexMessage = "Error.CorruptFormat";
					else
						lastIndexMessage = "Error.NoExtractor";
					return null;
				}
			}

			foreach (IField field in indexable.Fields)
			{
				// Fields whose raw value is not a Lucene Field are skipped without notice.
				Field luceneField = field.RawField as Field;
				if (luceneField != null)
					doc.Add(luceneField);
			}

			return doc;
		}
		#endregion
	}
}
