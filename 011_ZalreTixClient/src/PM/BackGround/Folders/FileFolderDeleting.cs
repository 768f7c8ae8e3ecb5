/*
 * Deletes the selected client documents and folders on the server as a background job. The fetch
 * step asks the user to confirm, turns the nodes into id and type pairs, and keeps only the
 * entries the folder service reports as deletable. The item handler then sends each batch to
 * FolderService.Delete under the group id stored in the worker context. A refused confirmation
 * yields an empty list, so nothing is deleted.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote;

namespace ZalreTix.Client.PM.BackGround.Folders
{
    /// <summary>
    /// Deletes a folder and all of its contents
    /// </summary>
    public class FileFolderDeleting : IPMBackGroundPlayer
    {
        readonly IPMBackGroundPlayer player;

        public FileFolderDeleting(Guid groupId, IList<IPMObject> nodes)
        {
            PMBackGroundWorker pmbd = new PMBackGroundWorker(GetItemsToDelete, groupId, nodes);
            pmbd.FetchSize = 1;
            // Stored in the context because the static handler receives only the worker and the
            // batch.
            pmbd.Context["GROUP_ID"] = groupId;
            pmbd.Title = LocalizedString.Get("Label.Deleting");
            pmbd.PMBackGroundItemHandlerCallBack = new PMBackGroundItemHandler(PMBackGroundDeleteItem);

            player = PMBackGroundPlayer.MakeList(pmbd);
        }

        private static int PMBackGroundDeleteItem(PMBackGroundWorker source, object item)
        {
            // A batch that is not an ArrayList, or that arrives without a worker, is skipped and
            // counts as 0.
            System.Collections.ArrayList list = item as System.Collections.ArrayList;
            if (list != null && source != null)
            {
                List<ZalreTixPair<Guid, XObjectType>> ids = new List<ZalreTixPair<Guid, XObjectType>>();
                foreach (Object o in list)
                {
                    ZalreTixPair<Guid, XObjectType> p = (ZalreTixPair<Guid, XObjectType>)o;
                    ids.Add(p);
                }
                Guid groupId = (Guid)source.Context["GROUP_ID"];

                // There is one Delete call per batch; the returned count is the number of ids
                // sent, not a result from the server.
                PMZalreTix.Root.FolderService.Delete(groupId, ids);
                return ids.Count;
            }
            return 0;
        }

        private static System.Collections.IList GetItemsToDelete(PMBackGroundWorker worker, params object[] args)
        {
            List<ZalreTixPair<Guid, XObjectType>> items = new List<ZalreTixPair<Guid, XObjectType>>();
            if (args.Length == 2)
            {
                IList<IPMObject> nodes = (IList<IPMObject>)args[1];
                List<ZalreTixPair<Guid, XObjectType>> idsToDelete = new List<ZalreTixPair<Guid, XObjectType>>();
                string msg = null;
                // Example: three nodes give the multiple-item message with 3, and one node gives
                // the single-item message with its name.
                if (nodes.Count > 1)
                {
                    msg = LocalizedString.Get("Message.Confirm.DestroyMultiple", nodes.Count);
                }
                else if (nodes.Count == 1)
                {
                    string name = nodes[0].Name;
                    msg = LocalizedString.Get("Message.Confirm.Destroy", name);
                }

                // A result of 0 from AskConfirm is taken as consent; any other value leaves items
                // empty.
                if (PMZalreTix.Root.PromptFactory.AskConfirm(msg) == 0)
                {
                    foreach (IPMObject node in nodes)
                    {
                        // Nodes that are neither PMDocument nor PMFolder are left out without
                        // notice.
                        if (node is PMDocument)
                            idsToDelete.Add(new ZalreTixPair<Guid, XObjectType>(node.Id, XObjectType.DOCUMENT));
                        else if (node is PMFolder)
                            idsToDelete.Add(new ZalreTixPair<Guid, XObjectType>(node.Id, XObjectType.FOLDER));
                    }
                    if (idsToDelete.Count > 0)
                    {
                        //Sort and get the essential items
                        IList<ZalreTixTriplet<Guid, XObjectType,string>> sorted = PMZalreTix.Root.FolderService.FindDeletableItems(idsToDelete);
                        foreach(ZalreTixTriplet<Guid,XObjectType,String>t in sorted)
                        {
                            // Entries whose third value is filled are dropped, so only items with
                            // an empty third value are deleted.
                            if (String.IsNullOrEmpty(t.Third))
                            {
                                items.Add(t);
                            }
                        }
                    }
                }
            }

            return items;
        }



        #region IPMBackGroundPlayer Members

        public void Play()
        {
            player.Play();
        }

        public PMBackGroundContext Context
        {
            get { return player.Context; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            player.Dispose();
        }

        #endregion
    }
}
