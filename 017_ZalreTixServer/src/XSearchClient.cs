/*
 * Remote facade that runs searches and indexing through the SearchClientFactory.Intance singleton.
 * A query returns a pager; the page size and result cap are set on it, and each page's result tree
 * is converted into a DTO by ObjCreator, so all pages are built in one call and sent to the client
 * together. Indexing loads the document or release by id and indexes it only when found. Enabled,
 * NonIndexedColor and CreateQuery pass straight through to the factory without calling Assert.
 */
using System;

using System.Drawing;

using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using SEInterfaces.SearchEngine;
using DrareNor.Search.BelveDor;
using SEInterfaces;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote;
using ZalreTix.Remote.Server;
using ZalreTix.Server.State;


namespace ZalreTix.Server
{
    public class XSearchClient : XBaseService, IXSearchClient
    {
        private readonly ISESearchClient searchClient;

        #region Ctor
        public XSearchClient(IServerStateContext context)
            : base(context)
        {
            // Reads the core server from the context, so the context's CoreServer must be set
            // before this facade is constructed, or this line throws.
            searchClient = context.CoreServer.SearchClient;
        }
        #endregion

        #region ISearchClient Members
        /// <summary>
        /// Execute a query search
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageSize"></param>
        /// <param name="maxResult"></param>
        /// <returns></returns>
        public XSearchPager ExecuteQuery(ISESearchQuery query, int pageSize, int maxResult)
        {
            this.Assert();
            ISESearchPager pager = SearchClientFactory.Intance.ExecuteQuery(query);
            // Page size and result cap are set before Count and PageCount are read below, so the
            // page count reflects them.
            pager.PageSize = pageSize;
            pager.MaxResult = maxResult;

            // PageCount is cast to int for the DTO; the pager is given the total count and the
            // number of pages it will hold.
            XSearchPager xpager = new XSearchPager(pager.Count, (int)pager.PageCount);

            for (int k = 0; k < pager.PageCount; k++)
            {
                SESearchTreeNode tree = pager.CreateResultTree(k);
                // Each page is converted as soon as it is created, so the number of pages added
                // equals the number of loop passes.
                XSearchResult xtree = ObjCreator.Create(tree);

                xpager.AddPage(xtree);
            }
            return xpager;
        }

        /// <summary>
        /// Execute a query search
        /// </summary>
        /// <param name="queries"></param>
        /// <param name="clause"></param>
        /// <param name="pageSize"></param>
        /// <param name="maxResults"></param>
        public XSearchPager ExecuteQuery(ISESearchQuery[] queries, string clause, int pageSize, int maxResults)
        {
            this.Assert();
            // The several queries are combined by the engine using the clause string, then paged
            // the same way as a single query.
            ISESearchPager pager = SearchClientFactory.Intance.ExecuteQuery(queries, clause);
            pager.PageSize = pageSize;
            pager.MaxResult = maxResults;

            XSearchPager xpager = new XSearchPager(pager.Count, (int)pager.PageCount);

            for (int k = 1; k <= pager.PageCount; k++)
            {
                SESearchTreeNode tree = pager.CreateResultTree(k);
                XSearchResult xtree = ObjCreator.Create(tree);

                xpager.AddPage(xtree);
            }
            return xpager;
        }

        /// <summary>
        /// Color of document non indexed
        /// </summary>
        public Color NonIndexedColor
        {
            get { return SearchClientFactory.Intance.NonIndexColor; }
            set { SearchClientFactory.Intance.NonIndexColor = value; }
        }

        /// <summary>
        /// Index the Document
        /// </summary>
        /// <param name="documentId">ID of Document</param>
        public void IndexDocument(Guid documentId)
        {
            Assert();
            IDocument document = LoadDocument(documentId, false);
            // A document that cannot be loaded is skipped without an error; IndexRelease behaves
            // the same for releases.
            if (null != document)
                SearchClientFactory.Intance.Index(document);
        }

        /// <summary>
        /// Index the Version
        /// </summary>
        /// <param name="releaseId">Id of version</param>
        public void IndexRelease(Guid releaseId)
        {
            Assert();
            IRelease version = LoadRelease(releaseId, false);
            if (null != version)
                SearchClientFactory.Intance.Index(version);
        }

        /// <summary>
        /// If search enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return SearchClientFactory.Intance.Enabled;
            }
            set
            {
                SearchClientFactory.Intance.Enabled = value;
            }
        }
        #endregion

        /// <summary>
        /// Create a query
        /// </summary>
        /// <returns>ISESearchQuery</returns>
        public ISESearchQuery CreateQuery()
        {
            // Returns an engine query object that the client fills in and passes back to
            // ExecuteQuery.
            return SearchClientFactory.Intance.CreateQuery();
        }
    }
}
