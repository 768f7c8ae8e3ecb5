/*
 * Fills one folder's child-folder list from the folder service, and chooses which folders to show
 * by whether the parent is a trash folder. LoadItems clears the list when the parent cannot be
 * browsed. Otherwise it asks the service for the parent's subfolders and wraps each one that
 * qualifies through PMZalreTix.Root. Ids already present are skipped, so repeated loads do not add
 * duplicate entries.
 */
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.PM
{
    public class PMFoldersCollection : PMCollection<PMFolder>
    {
        /// <summary>
        /// Folder whose subfolders this collection holds; its Browsable, IsDeleted and Id settings
        /// drive LoadItems.
        /// </summary>
        private readonly PMFolder parentFolder;

        ///<summary>構造器</summary>
        public PMFoldersCollection(PMFolder parentFolder)
        {
            this.parentFolder = parentFolder;
        }

        public override void UnRegisterEvents()
        {
        }

        #region --protected override method--
        protected override void LoadItems()
        {
            // A non-browsable parent leaves the collection empty, whatever it held before.
            if (parentFolder.Browsable == false)
            {
                Clear();
                return;
            }

            //文件夾列表
            if (parentFolder is PMTrashFolder)
            {
                if (!parentFolder.IsDeleted)
                {
                    IList<XFolder> dbDirs = PMZalreTix.Root.FolderService.GetFolders(parentFolder.Id);
                    foreach (XFolder folder in dbDirs)
                    {
                        // In the trash, a subfolder qualifies if it is deleted itself or the
                        // folder service reports ContainsDeleted or HasDeletedParent for it. A
                        // folder that is not deleted can still appear this way.
                        if (folder.IsDeleted || PMZalreTix.Root.FolderService.ContainsDeleted(folder.Id) ||
                            PMZalreTix.Root.FolderService.HasDeletedParent(folder.Id))
                            if (this[folder.Id] == null)
                                Add(PMZalreTix.Root.CreatePMTrashFolder(folder.Id));
                    }
                }
                else
                    Clear();
            }
            else
            {
                IList<XFolder> dbDirs = PMZalreTix.Root.FolderService.GetFolders(parentFolder.Id);
                foreach (XFolder folder in dbDirs)
                {
                    // Outside the trash, only subfolders that are not deleted are wrapped, each
                    // through CreatePMFolder with false.
                    if (folder.IsDeleted == false)
                    {
                        if (this[folder.Id] == null)
                            Add(PMZalreTix.Root.CreatePMFolder(folder.Id, false));
                    }
                }
            }
        } 
        #endregion
    }
}
