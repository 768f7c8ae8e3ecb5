/*
 * Disposable pager over search results that reads one page by index, or all results, and builds a
 * result tree per page.
 */
using System;
using System.Collections.Generic;

namespace SEInterfaces.SearchEngine
{
    public interface ISESearchPager:IDisposable
    {
        int Count { get;}
        int MaxResult { get; set; }
        int PageSize { get; set; }
        double PageCount { get; }
        IEnumerable<ISESearchResult> GetResults(int pageIndex);
        IEnumerable<ISESearchResult> GetResults();
        SESearchTreeNode CreateResultTree(int pageIndex);
    }
}
