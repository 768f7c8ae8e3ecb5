/*
 * Tracks one history node per document id under a parent folder, and adds release nodes beneath a
 * document's history once that history exists. AddHistory creates or reuses the node, attaches it
 * to the parent, then refreshes and browses to it; AddRelease only appends to a history already
 * recorded. RemoveHistory unhooks the node, forgets it and marks it invalid, while deleting it
 * from the view is left to the caller. The mutating methods return early while the explorer
 * connection is closed and log exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using ZalreTix.NSExtension.Nodes;
using ZalreTix.Client.PM;
using ZalreTix.NSExtension.Helper.Cache;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Helper
{
    class HistoryHelper : IHistoryManageable, IEnumerable<ExHistoryNode>
    {
        private NSEFolder parentFolder;
        public NSEFolder ParentFolder 
        { 
            get { return parentFolder; }
            set { parentFolder = value; }
        }
        /// <summary>
        /// History nodes keyed by document id; AddRelease looks up a release's DocumentId among
        /// these keys.
        /// </summary>
        private readonly Dictionary<Guid, ExHistoryNode> histories = new Dictionary<Guid, ExHistoryNode>();

        public HistoryHelper(NSEFolder parentFolder)
        {
            this.parentFolder = parentFolder;
        }

        /// <summary>
        /// A release whose document has no history yet is dropped, not queued, so AddHistory must
        /// run first for it to appear. Each call adds a new release node without looking for an
        /// existing one, so adding the same release twice lists it twice.
        /// </summary>
        public void AddRelease(PMRelease release)
        {
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return;
                }

                if (ParentFolder == null || release == null)
                    return;

                if (histories.ContainsKey(release.DocumentId))
                {
                    ExHistoryNode h = histories[release.DocumentId];
                    ExReleaseNode r = new ExReleaseNode(release);
                    h.AddChild(r);
                    // Refreshes the history node rather than the parent folder, since the new
                    // release is its child.
                    h.RefreshView();
                    h.NotifyUpdated();
                }
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }

        /// <summary>
        /// Plain lookup; unlike the other methods it does not check the connection.
        /// </summary>
        public bool Exists(Guid documentId)
        {
            return histories.ContainsKey(documentId);
        }

        /// <summary>
        /// Creates the document's node on first request and reuses it afterwards, refreshing the
        /// parent and browsing to it either way. Returns null when the connection is closed, the
        /// parent or document is null, or an exception is thrown before the node is assigned.
        /// </summary>
        public ExHistoryNode AddHistory(PMDocument document)
        {
            ExHistoryNode historyNode = null;
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return null;
                }

                if (ParentFolder != null)
                {
                    if (document != null )
                    {
                        if (!histories.ContainsKey(document.Id))
                        {
                            historyNode = new ExHistoryNode(document);
                            parentFolder.AddChild(historyNode);
                            histories.Add(document.Id, historyNode);

                        }
                        else
                            historyNode = histories[document.Id];
                        parentFolder.RefreshView();
                        parentFolder.NotifyUpdated();
                        parentFolder.BrowseToChild(historyNode);
                    }
                }
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
            return historyNode;
        }

        public void RemoveHistory(Guid id)
        {
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return;
                }

                if (histories.ContainsKey(id))
                {
                    ExHistoryNode historyNode = histories[id];
                    historyNode.UnRegisterEvent();
                    histories.Remove(id);
                    // Beyond what the checkout helper does on removal, the node is also marked
                    // invalid once it is out of the map.
                    historyNode.SetValid(false);
                }
            }
            catch(Exception ex)
            {
                NLogger.Log(ex);
            }
        }

        #region IEnumerable<ExHistoryNode> Members

        /// <summary>
        /// Yields the tracked history nodes lazily from the dictionary, so the map must not change
        /// during a loop over them.
        /// </summary>
        IEnumerator<ExHistoryNode> IEnumerable<ExHistoryNode>.GetEnumerator()
        {
            foreach (var item in histories)
            {
                yield return item.Value;
            }
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((IEnumerable<ExHistoryNode>)this).GetEnumerator();
        }

        #endregion
    }
}
