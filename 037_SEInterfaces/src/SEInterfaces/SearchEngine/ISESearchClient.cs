/*
 * Defines a disposable search client that indexes and removes documents and releases, either from
 * the object or by Guid. It runs queries that return pagers, and reports index state through
 * counters, total size, an enabled flag and events. A query is obtained from CreateQuery and
 * passed to ExecuteQuery, which returns an ISESearchPager for reading results page by page.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.DocumentService;
using DrareNor.Search.BelveDor;
using System.Drawing;

namespace SEInterfaces.SearchEngine
{
    public interface ISESearchClient : IDisposable
    {
        IEnumerable<IIdxQueuedSEObject> IdxQueuedObjects { get; }
        void Index(IRelease release);
        void Index(IDocument document);
        void NotifyDocument(Guid did);
        void NotifyRelease(Guid rid);
        void DeleteDocument(Guid documentId);
        void DeleteRelease(Guid releaseId);
        void Activate(IPeerService peerService, IDocumentService docService);
        ISESearchPager ExecuteQuery(ISESearchQuery query);
        /// <summary>
        /// Takes several queries plus a clause string that combines them; the interface itself does
        /// not define the clause format.
        /// </summary>
        ISESearchPager ExecuteQuery(ISESearchQuery[] queries, string clause);
        ISESearchQuery CreateQuery();
        bool IsIndexed(IDocument document);
        bool IsIndexed(IRelease release);
        void CompactIndex();
        int RemainingCount { get; }
        int DeletingCount { get; }
        long IndexTotalSize { get; }
        event EventHandler<SEIndexedArgs> ObjectIndexed;
        event EventHandler Changed;
        event EventHandler<IndexNotifyArgs> IndexNotify;
        String IndexDirectoy { get; }
        Boolean Enabled { get; set; }
        Color NonIndexColor { get; set; }
        void DeleteGroup(Guid gid);
        void DestroyDocument(Guid documentId);
    }


}
