/*
 * Pages through a search result reader, caps how many hits are visible, and wraps each raw hit as
 * an SESearchResult. Count limits the reader's size to MaxResult, which defaults to 200. Both
 * GetResults overloads and PageCount are derived from that capped figure and from PageSize, which
 * defaults to 20. CreateResultTree turns one page, or all capped results for index 0, into a
 * two-level tree with documents at the top and their releases beneath them. It also deletes index
 * entries whose objects could not be loaded. Disposing the pager disposes the reader it was given.
 */
using System;
using System.Collections.Generic;
using DrareNor.Search.Index;
using DrareNor.Search;
using SEInterfaces.SearchEngine;

namespace Com.EltaNex.Common.CalneDex.SearchEngine
{
    /// <summary>
    /// The default implementation for pagination
    /// </summary>
    internal class SESearchPager : ISESearchPager, IDisposable
    {
        readonly IResultReader m_reader;
        int m_pageSize;
        int maxResult = 200;

        public SESearchPager(IResultReader reader)
        {
            m_reader = reader;
            m_pageSize = 20;
        }

      
        ~SESearchPager()
        {
            this.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Create SESearchTreeNode
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public SESearchTreeNode CreateResultTree(int pageIndex)
        {
            // Maps a document ID to its tree node, so that a document and its releases share one
            // node whichever of them arrives first.
            Dictionary<Guid, SESearchTreeNode> rootNodes = new Dictionary<Guid, SESearchTreeNode>();
            // Root with no object of its own; its direct children are the document nodes.
            SESearchTreeNode mrootNode = new SESearchTreeNode(null);
            IEnumerable<ISESearchResult> result;
            // Returns page
            if (pageIndex == 0)
                result = GetResults();
            else
                result = GetResults(pageIndex);
            // Create node
            foreach (ISESearchResult sename in result)
            {
                if (sename.SEObject is DocumentService.IDocument)
                {
                    // A document that was already added as the parent of an earlier release is not
                    // added a second time.
                    if (!rootNodes.ContainsKey(sename.ID))
                    {
                        SESearchTreeNode node = new SESearchTreeNode(sename.SEObject);
                        mrootNode.Nodes.Add(node);
                        rootNodes.Add(sename.ID, node);
                    }
                }
                else if (sename.SEObject is DocumentService.IRelease)
                {
                    SESearchTreeNode nodedoc;
                    Guid docid = ((DocumentService.IRelease)sename.SEObject).DocumentId;
                    if (rootNodes.ContainsKey(docid))
                        nodedoc = rootNodes[docid];
                    else
                    {
                        // The parent node is built from the release's own document when that
                        // document has not yet appeared on this page.
                        nodedoc = new SESearchTreeNode((VirtualSpaceService.ISEObject)((DocumentService.IRelease)sename.SEObject).Document);
                        rootNodes.Add(docid, nodedoc);
                        mrootNode.Nodes.Add(nodedoc);
                    }
                    SESearchTreeNode node = new SESearchTreeNode(sename.SEObject);
                    nodedoc.Nodes.Add(node);
                }
                else
                {
                    // A hit whose object came back null but whose type is known has its index
                    // entry deleted, for documents, releases and groups only, and it adds no node
                    // to the tree.
                    if (sename.SEObject == null && sename.ObjectType.HasValue)
                    {
                        switch (sename.ObjectType.Value)
                        {
                            case (int)SEObjectTypes.Document:
                                SearchClientFactory.Intance.DeleteDocument(sename.ID);
                                break;
                            case (int)SEObjectTypes.Release:
                                SearchClientFactory.Intance.DeleteRelease(sename.ID);
                                break;
                            case (int)SEObjectTypes.Group:
                                SearchClientFactory.Intance.DeleteGroup(sename.ID);
                                break;
                        }
                    }
                }
            }
            return mrootNode;
        }

        #region ISESearchPager Members
        /// <summary>
        /// Gets number of results
        /// </summary>
        public int Count
        {
            // Example: a reader with 500 hits and MaxResult 200 gives 200; a reader with 45 hits
            // gives 45.
            get { return Math.Min(m_reader.Count, MaxResult); }
        }

        /// <summary>
        /// Gets or sets the maximum number of results
        /// </summary>
        public int MaxResult
        {
            get { return maxResult; }
            set { maxResult = value; }
        }

        /// <summary>
        /// Gets or sets the number of results to display per page
        /// </summary>
        public int PageSize
        {
            get { return m_pageSize; }
            set { m_pageSize = value; }
        }

        /// <summary>
        /// Gets number of pages, depend of PageSize
        /// </summary>
        public double PageCount
        {
            // Example: Count 45 and PageSize 20 give 45 / 20 = 2.25, which rounds up to 3 pages.
            get { return Math.Ceiling(((double)this.Count / (double)this.PageSize)); }
        }

        /// <summary>
        /// Returns the results contained in the page corresponding to the page index
        /// </summary>
        /// <param name="pageIndex">Index of page start at 1</param>
        /// <returns></returns>
        public IEnumerable<ISESearchResult> GetResults(int pageIndex)
        {
            if (pageIndex < 1)
                throw new ArgumentException("The page index must be greater than 0", "pageIndex");
            // Pages are 1-based: with PageSize 20, pageIndex 3 gives startIndex 40 and stopIndex
            // min(60, reader count).
            int startIndex = PageSize * (pageIndex - 1);
            int stopIndex = Math.Min(startIndex + PageSize, m_reader.Count);
            // Bounding the loop by Count as well keeps paging within MaxResult, and a page past
            // the end yields nothing.
            for (int i = startIndex; i < Math.Min(stopIndex, this.Count); i++)
            {
                yield return new SESearchResult(m_reader[i]);
            }
        }

        /// <summary>
        /// Returns all results, up to Count
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ISESearchResult> GetResults()
        {
            int i = 1;
            foreach (ISearchResult result in m_reader)
            {
                // i numbers the hit about to be returned, so enumeration stops after exactly Count
                // items; with Count 200, the 201st hit ends it.
                if (i > this.Count)
                {
                    yield break;
                }
                yield return new SESearchResult(result);
                i++;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the reader passed to the constructor; the pager holds no other resources.
            if (m_reader != null)
                m_reader.Dispose();
        }
        #endregion
    }
}
