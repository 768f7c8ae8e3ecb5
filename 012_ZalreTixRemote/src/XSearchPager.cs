/*
 * Stores search results page by page: counts are fixed at construction, AddPage appends pages, and
 * the indexer reads them in insertion order.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote
{
    /// <summary>
    /// Pagination of search results.
    /// </summary>
    [Serializable]
    public class XSearchPager
    {
        private readonly int itemCount;
        private readonly int pageCount;
       
        private readonly List<XSearchResult> results = new List<XSearchResult>();

        /// <summary>
        /// Both counts are stored as given, never checked against the pages added later.
        /// </summary>
        public XSearchPager(int count, int pageCount)
        {
            itemCount = count;
            this.pageCount = pageCount;
        }

        public int ItemCount
        {
            get{return itemCount;}
        }

        /// <summary>
        /// An index outside zero up to the number of pages added so far throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public XSearchResult this[int index]
        {
            get { return results[index]; }
        }

        public int PageCount
        {
            get { return pageCount; }
        }

        public void AddPage(XSearchResult result) {
            if (result == null) throw new ArgumentNullException("result");
            results.Add(result);
        } 
    }
}
