/*
 * Empties a group's recycle bin in the background once the user confirms, optionally archiving the
 * deleted items to a zip file first. The constructor builds an optional archive worker and a
 * destroy worker and chains them with PMBackGroundPlayer.MakeList, so archiving runs before
 * destruction. The two workers share the player's context: the archive step stores the loaded
 * items under DESTROY_ITEMS, and the destroy step reuses that list instead of loading the items
 * again. Play, Context and Dispose just forward to that player, and do nothing when the user
 * cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;


namespace ZalreTix.Client.PM.BackGround.Folders
{
    public class FileFolderEmptyBin : IPMBackGroundPlayer
    {
        /// <summary>
        /// Null when the user cancelled the confirmation; every member checks it before use.
        /// </summary>
        private readonly IPMBackGroundPlayer player;

        public FileFolderEmptyBin(Guid groupId)
        {
            // Button index 1 is "yes and archive" and index 0 is "yes"; any other answer,
            // including cancel, builds no worker and leaves the player null.
            var ihm = PMZalreTix.Root.PromptFactory.AskConfirm(LocalizedString.Get("Message.EmptyBinConfirmation"), null,
                                                                new UIButton[] { UIButton.ButtonYes0, UIButton.YesAndArchive, UIButton.ButtonCancel0 });
            if (ihm != 0 && ihm != 1)
                return;

            PMBackGroundWorker archiveWorker = null;
            PMBackGroundWorker destroyWorker = null;
            string filepath = string.Empty;

            if (ihm == 1)
            {
                var box = PMZalreTix.Root.PromptFactory.CreateSaveBox(".zip", "Title.Archive");
                // Only a save box result of 0 creates the archive worker; otherwise archiveWorker stays
                // null and MakeList skips it, so only destruction runs.
                if (box.ShowDialog(null) == 0)
                {
                    filepath = box.FileName;
                    // Two arguments, group id and zip path, which is the exact count
                    // GetItemsForArchive requires.
                    archiveWorker = new PMBackGroundWorker(GetItemsForArchive, new object[] { groupId, filepath });
                    archiveWorker.Context["ZIP_PATH"] = filepath;
                    archiveWorker.Title = LocalizedString.Get("Message.ArchiveInProgress");
                    archiveWorker.Context["GROUP_ID"] = groupId;
                    archiveWorker.PMBackGroundItemHandlerCallBack = PMBackGroundAddItemToArchive;
                }
            }

            destroyWorker = new PMBackGroundWorker(GetItemsToDestroy, new object[] { groupId });
            destroyWorker.Title = LocalizedString.Get("Menu.Destroy");
            destroyWorker.Context["GROUP_ID"] = groupId;
            destroyWorker.PMBackGroundItemHandlerCallBack = PMBackGroundDestroyItem;

            // MakeList drops a null archive worker, so the player holds either archive then
            // destroy, or destroy alone.
            player = PMBackGroundPlayer.MakeList(archiveWorker, destroyWorker);
            player.Context["ZIP_PATH"] = filepath;
        }

        /// <summary>
        /// Item must be an ArrayList of IXObject, and its ids go to DestroyList in one call, so a
        /// list of 3 objects destroys 3 ids and returns 3. Any other item destroys nothing and
        /// returns 0, and an empty list skips the service call.
        /// </summary>
        private static int PMBackGroundDestroyItem(PMBackGroundWorker worker, object item)
        {
            var items = item as ArrayList;
            if (items != null)
            {
                var guids = new List<Guid>();
                foreach (IXObject o in items)
                    guids.Add(o.Id);

                if (guids.Count > 0)
                    PMZalreTix.Root.FolderService.DestroyList(guids);

                return guids.Count;
            }

            return 0;
        }

        private IList GetItemsToDestroy(PMBackGroundWorker worker, object[] args)
        {
            // Only GetItemsForArchive sets this entry, and that step runs first, so destruction
            // removes exactly what was archived; without an archive the items are loaded here.
            // This needs the Player that MakeList assigns.
            if (worker.Player.Context["DESTROY_ITEMS"] == null)
            {
                var ocs = GetItems(args);
                return ocs;
            }
            var r = worker.Player.Context["DESTROY_ITEMS"];
            return (IList) r;
        }

        /// <summary>
        /// args[0] must be a boxed Guid. Each deleted id is tried as a folder, then as a document;
        /// ids that load as neither are dropped.
        /// </summary>
        private static List<IXObject> GetItems(params object[] args)
        {
            var lists = new List<IXObject>();
            var groupId = (Guid) args[0];

            var guids = PMZalreTix.Root.FolderService.GetDeletedItems(groupId);
            foreach (var guid in guids)
            {
                var item = PMZalreTix.Root.FolderService.LoadFolderById(guid) as IXObject;
                if (item == null)
                    item = PMZalreTix.Root.DocumentService.LoadDocumentById(guid);

                if (item != null)
                    lists.Add(item);
            }
            return lists;
        }

        private static IList GetItemsForArchive(PMBackGroundWorker worker, object[] args)
        {
            var lists = new List<IXObject>();
            // On a wrong argument count DESTROY_ITEMS stays unset, so the destroy worker later
            // loads its own list.
            if (args == null || args.Length != 2)
                return lists;

            var groupId = (Guid)args[0];
            lists = GetItems(groupId);
            worker.Player.Context["DESTROY_ITEMS"] = lists;

            return lists;
        }

        /// <summary>
        /// Archives the whole shared DESTROY_ITEMS list to ZIP_PATH, not just the given item, and
        /// returns the list's count.
        /// </summary>
        private static int PMBackGroundAddItemToArchive(PMBackGroundWorker worker, object item)
        {
            var zipPath = (string) worker.Context["ZIP_PATH"];
            var lists = (List<IXObject>) worker.Player.Context["DESTROY_ITEMS"];

            PMFolder.Archive(zipPath, lists);
            return lists.Count;
        }

        #region IPMBackGroundPlayer Members...

        public void Play()
        {
            if (player != null)
                player.Play();
        }

        public PMBackGroundContext Context
        {
            get
            {
                if (player != null)
                    return player.Context;

                return null;
            }
        }

        public void Dispose()
        {
            if (player != null)
                player.Dispose();
        }

        #endregion
    }
}
