/*
 * Indexes documents and releases and runs searches. A query comes from CreateQuery and is then
 * passed to ExecuteQuery, which returns a pager sized by pageSize and capped by the result limit.
 */
using System;
using System.Drawing;
using DrareNor.Search.BelveDor;

namespace ZalreTix.Remote.Server
{
    public interface IXSearchClient
    {
        Color NonIndexedColor { get; set; }
        bool Enabled { get; set; }
        void IndexDocument(Guid documentId);
        void IndexRelease(Guid releaseId);
        ISESearchQuery CreateQuery();
        XSearchPager ExecuteQuery(ISESearchQuery query, int pageSize, int maxResult);
        /// <summary>
        /// Combines several queries with an operator given as a string.
        /// </summary>
        XSearchPager ExecuteQuery(ISESearchQuery[] queries, string op, int pageSize, int maxResults);
    }
}
