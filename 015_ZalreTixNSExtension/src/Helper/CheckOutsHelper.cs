/*
 * Keeps one checkout node for each group or folder id under a parent folder, so asking again for a
 * known id reuses its node instead of adding another. Both AddCheckOuts overloads create the node,
 * attach it to the parent, record it in a dictionary keyed by the source id, then refresh the
 * parent and browse to the node. RemoveCheckOuts only unhooks the node's events and forgets it;
 * deleting the node from the view is left to the caller, as MenuHelper.DeleteCheckOuts does right
 * after. Each operation does nothing while the explorer connection is closed, and exceptions are
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using ZalreTix.NSExtension.Nodes;
using ZalreTix.Client.PM;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.NSExtension.Helper.Cache;

namespace ZalreTix.NSExtension.Helper
{
    class CheckOutsHelper : ICheckOutManageable, IEnumerable<ExCheckOuts>
    {
        /// <summary>
        /// Folder that new checkout nodes are added under and refreshed; while it is null both
        /// AddCheckOuts overloads return null without adding anything.
        /// </summary>
        private NSEFolder parentFolder;
        public NSEFolder ParentFolder
        {
            get { return parentFolder; }
            set { parentFolder = value; }
        }
        /// <summary>
        /// Tracked nodes keyed by the id of the group or folder they were made from; both kinds
        /// share this one map, so equal ids from either source resolve to the same node.
        /// </summary>
        private readonly Dictionary<Guid, ExCheckOuts> checkOuts = new Dictionary<Guid, ExCheckOuts>();

        public CheckOutsHelper(NSEFolder parentFolder)
        {
            this.parentFolder = parentFolder;
        }

        /// <summary>
        /// Returns the group's node, creating it only on the first request for that id. Returns
        /// null when the connection is closed, the parent or group is null, or an exception is
        /// thrown before the node is assigned; an exception after that point is logged and the node
        /// is still returned.
        /// </summary>
        public ExCheckOuts AddCheckOuts(PMGroup group)
        {
            ExCheckOuts checkOutsNode = null;
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return null;
                }

                if (ParentFolder != null)
                {
                    if (group != null)
                    {
                        if (!checkOuts.ContainsKey(group.Id))
                        {
                            checkOutsNode = new ExCheckOuts(group);
                            parentFolder.AddChild(checkOutsNode);
                            // Recorded only after AddChild succeeds, so a failing AddChild leaves
                            // no entry and the next call tries again.
                            checkOuts.Add(group.Id, checkOutsNode);

                        }
                        else
                            checkOutsNode = checkOuts[group.Id];
                        // Runs for new and existing nodes alike, so requesting a known group again
                        // re-selects its node.
                        parentFolder.RefreshView();
                        parentFolder.NotifyUpdated();
                        parentFolder.BrowseToChild(checkOutsNode);
                    }
                }
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
            return checkOutsNode;
        }

        /// <summary>
        /// Same flow as the group overload, keyed by the object's Id.
        /// </summary>
        public ExCheckOuts AddCheckOuts(IPMObject folder)
        {
            ExCheckOuts checkOutsNode = null;
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return null;
                }

                if (ParentFolder != null)
                {
                    if (folder != null)
                    {
                        if (!checkOuts.ContainsKey(folder.Id ))
                        {
                            checkOutsNode = new ExCheckOuts(folder);
                            parentFolder.AddChild(checkOutsNode);
                            checkOuts.Add(folder.Id, checkOutsNode);

                        }
                        else
                            checkOutsNode = checkOuts[folder.Id];
                        parentFolder.RefreshView();
                        parentFolder.NotifyUpdated();
                        parentFolder.BrowseToChild(checkOutsNode);
                    }
                }
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
            return checkOutsNode;
        }

        /// <summary>
        /// An unknown id is ignored. The node stays in the parent folder until it is deleted
        /// elsewhere.
        /// </summary>
        public void RemoveCheckOuts(Guid id)
        {
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return;
                }

                if (checkOuts.ContainsKey (id ))
                {
                    ExCheckOuts checkOutsNode = checkOuts[id];
                    checkOutsNode.UnRegisterEvent();
                    checkOuts.Remove(id);
                }

            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }


        #region IEnumerable<ExCheckOuts> Members

        /// <summary>
        /// Iterates the dictionary lazily, so adding or removing nodes while a loop over this
        /// helper is running makes the enumerator throw.
        /// </summary>
        IEnumerator<ExCheckOuts> IEnumerable<ExCheckOuts>.GetEnumerator()
        {
            foreach (var item in checkOuts)
            {
                yield return item.Value;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Non-generic enumeration hands off to the generic enumerator above.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((IEnumerable<ExCheckOuts>)this).GetEnumerator();
        }

        #endregion
    }
}
