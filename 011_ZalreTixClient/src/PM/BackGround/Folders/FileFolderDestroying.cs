using System;
using System.Collections.Generic;
using System.Collections;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using ZalreTix.Client.Commands;

namespace ZalreTix.Client.PM.BackGround.Folders
{
    /// <summary>
    /// Destroy every item (archive or/and destroy items) displayed by the Trash
    /// </summary>
    public class FileFolderDestroying : IPMBackGroundPlayer
    {
        /// <summary>
        /// Stays null when the first confirmation is refused; Play, Dispose and Context test
        /// for that.
        /// </summary>
        readonly IPMBackGroundPlayer player;

        public FileFolderDestroying(IXGroup group, IList<IPMObject> nodes, object state)
        {
            if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_suppr_msg") == 0)
            {

                // Archive before
                PMBackGroundWorker archive = null;
                // Archiving is optional; declining it or cancelling the save box still lets the
                // destroy step run.
                if (PMZalreTix.Root.PromptFactory.AskConfirm2("Message.Confirm.Archive") == 0)
                {
                    FileBox sb = PMZalreTix.Root.PromptFactory.CreateSaveBox(".zip", "Title.Archive");

                    if (sb.ShowDialog(state) == 0)
                    {
                        // Run in order by one player: the archive step first if present, then
                        // destroy. A null archive worker is passed on as is.
                        archive = new PMBackGroundWorker(GetItemsForArchive, group, nodes, sb.FileName);
                        archive.Title = LocalizedString.Get("Message.ArchiveInProgress");
                        archive.Context["GROUP"] = group;
                        archive.PMBackGroundItemHandlerCallBack = new PMBackGroundItemHandler(PMBackGroundAddItemToArchive);
                    }
                }

                // The state is passed as the third argument only because GetItems needs more than
                // two arguments.
                PMBackGroundWorker destroy = new PMBackGroundWorker(GetItemsToDestroy, group, nodes, state);
                destroy.Title = LocalizedString.Get("Menu.Destroy");
                destroy.Context["GROUP"] = group;
                destroy.PMBackGroundItemHandlerCallBack = new PMBackGroundItemHandler(PMBackGroundDestroyItem);

                player = PMBackGroundPlayer.MakeList(archive, destroy);
            }
        }

        /// <summary>
        /// Context of the player
        /// </summary>
        public PMBackGroundContext Context
        {
            get { return player != null ? player.Context : null; }
        }

        /// <summary>
        /// Launches the player
        /// </summary>
        public void Play()
        {
            if (player != null)
                player.Play();
        }

        /// <summary>
        /// Disposes the player
        /// </summary>
        public void Dispose()
        {
            if (player != null)
                player.Dispose();
        }

        /// <summary>
        /// Gets the items to archive or delete.
        /// This function doesn't destroy the items.
        /// </summary>
        /// <param name="args">
        /// <list type="table">
        /// <listheader><term>Arg</term><description>Description</description></listheader>
        /// <item><term>args[0]</term><description>The group</description></item>
        /// <item><term>args[1]</term><description>The items to destroy</description></item>
        /// <item><term>args[2]</term><description>Context of the UI React</description></item>
        /// </list>
        /// </param>
        private static List<IXObject> GetItems(params object[] args)
        {
            // Items are loaded one by one, so large trash content means many server round trips.
            List<IXObject> items = new List<IXObject>();
            if (args != null && args.Length > 2)
            {
                IList<IPMObject> nodes = (IList<IPMObject>)args[1];
                foreach (IPMObject node in nodes)
                {
                    if (node is PMTrashFolder)
                    {
                        List<Guid> ids = PMZalreTix.Root.FolderService.GetDeletedItems(node.Id);
                        foreach (Guid id in ids)
                        {
                            // An id is tried as a folder first, then as a document; ids matching
                            // neither are skipped.
                            IXObject xo = PMZalreTix.Root.FolderService.LoadFolderById(id);
                            if (xo == null)
                                xo = PMZalreTix.Root.DocumentService.LoadDocumentById(id);
                            if (xo != null)
                                items.Add(xo);
                        }
                        // A trash folder that is itself deleted is destroyed along with its
                        // contents.
                        if (((PMTrashFolder)node).IsDeleted)
                        {
                            IXObject xo = PMZalreTix.Root.FolderService.LoadFolderById(node.Id);
                            items.Add(xo);
                        }

                    }
                    else if (node is PMTrashDocument)
                    {
                        IXObject xo = PMZalreTix.Root.DocumentService.LoadDocumentById(node.Id);
                        items.Add(xo);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Gets the items to archive.
        /// This function only collects the items and stores the zip path in the context under the key "ZIP_PATH".
        /// </summary>
        /// <param name="args">
        /// <list type="table">
        /// <listheader><term>Arg</term><description>Description</description></listheader>
        /// <item><term>args[0]</term><description>The group</description></item>
        /// <item><term>args[1]</term><description>The items to destroy</description></item>
        /// <item><term>args[2]</term><description>The path of the zip file</description></item>
        /// </list>
        /// </param>
        private static System.Collections.IList GetItemsForArchive(PMBackGroundWorker worker, params object[] args)
        {
            // The list is stored in the player context under DESTROY_ITEMS even when empty, so the
            // destroy step uses the same list and never loads it again.
            List<IXObject> items = new List<IXObject>();
            if (args != null && args.Length > 2)
            {
                string zipPath = args[2].ToString();
                items = GetItems(args);
                worker.Context["ZIP_PATH"] = zipPath;

            }

            worker.Player.Context["DESTROY_ITEMS"] = items;

            return items;
        }


        /// <summary>
        /// Archives the items collected by GetItemsForArchive
        /// </summary>
        /// <remarks>
        /// To archive something, I need to save th XObject in the context
        /// </remarks>
        private static int PMBackGroundAddItemToArchive(PMBackGroundWorker worker, object item)
        {
            List<IXObject> items = (List<IXObject>)worker.Player.Context["DESTROY_ITEMS"];
            string zipPath = (string)worker.Context["ZIP_PATH"];
            PMFolder.Archive(zipPath, items);
            return items.Count;
        }

        /// <summary>
        /// Delete the item
        /// </summary>
        private static int PMBackGroundDestroyItem(PMBackGroundWorker source, object item)
        {
            // Ids are destroyed together in one DestroyList call for each batch; an empty batch
            // sends nothing.
            ArrayList items = item as ArrayList;
            if (items != null)
            {
                List<Guid> ids = new List<Guid>();
                foreach (Object o in items)
                {
                    IXObject xo = (IXObject)o;
                    ids.Add(xo.Id);
                }
                if (ids.Count > 0)
                    PMZalreTix.Root.FolderService.DestroyList(ids);
                return ids.Count;
            }
            return 0;
        }

        /// <summary>
        /// Gets the item
        /// </summary>
        /// <param name="worker">the PMWorker</param>
        /// <param name="args">see GetItems</param>
        /// <remarks>
        /// To destroy element I dont need to save element in the worker context.
        /// </remarks>
        private static IList GetItemsToDestroy(PMBackGroundWorker worker, params object[] args)
        {
            // Loads the items only when no archive step ran before; otherwise it reuses the list
            // that was archived, so what is destroyed matches the zip.
            if (worker.Player.Context["DESTROY_ITEMS"] == null)
            {
                List<IXObject> items = GetItems(args);
                return items;
            }
            else
            {
                Object o = worker.Player.Context["DESTROY_ITEMS"];
                return (IList)o;
            }
        }

    }
}
