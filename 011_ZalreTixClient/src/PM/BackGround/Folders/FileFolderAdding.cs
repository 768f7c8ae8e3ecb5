/*
 * Adds local files and folders under a client folder as a background job. The constructor wires a
 * PMBackGroundWorker whose fetch step expands the chosen paths into the files and directories
 * below them. Its item handler recreates each entry on the server relative to the directory of the
 * first path. Play, Context and Dispose hand off to the player built from that worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote;

namespace ZalreTix.Client.PM.BackGround.Folders
{
    public class FileFolderAdding : IPMBackGroundPlayer
    {
        readonly IPMBackGroundPlayer player;

        public FileFolderAdding(PMFolder folder, IList<string> paths)
        {
            PMBackGroundWorker pmbd = new PMBackGroundWorker(GetFilesAndFolders, folder, paths);
            pmbd.Title = LocalizedString.Get("Title.Add");
            pmbd.Context["SE_BASE_FOLDER"] = folder;
            // Reads paths[0], so the list must hold at least one path; every path is treated as
            // lying under this same parent directory.
            pmbd.Context["BASE_PATH"] = Path.GetDirectoryName(paths[0]);
            pmbd.PMBackGroundItemHandlerCallBack = new PMBackGroundItemHandler(PMBackGroundAddItem);

            player = PMBackGroundPlayer.MakeList(pmbd);
        }

        private static int PMBackGroundAddItem(PMBackGroundWorker source, object item)
        {
            System.Collections.IList list = item as System.Collections.IList;
            if (list != null && source != null)
            {
                int count = 0;
                foreach (Object o in list)
                {
                    string filePath = o.ToString();
                    // A path missing on disk ends the batch at once with 0, even when earlier
                    // items of the batch were already added.
                    if (!File.Exists(filePath) && !Directory.Exists(filePath))
                        return 0;

                    string basePath = (string)source.Context["BASE_PATH"];
                    PMFolder parentFolder = source.Context["SE_BASE_FOLDER"] as PMFolder;
                    if (parentFolder == null)
                        throw new Exception("Parent folder does not exists");

                    //Files
                    if (File.Exists(filePath))
                    {
                        // Example on Windows: base C:\a and file C:\a\b\c\f.txt give the folder
                        // path \b\c, split into an empty segment, b and c, for AddSubFolders. A
                        // file directly under C:\a gives an empty path and goes into the base
                        // folder itself.
                        string folderPath = Path.GetDirectoryName(filePath).Remove(0, basePath.Length);
                        XFolder parent = (XFolder)parentFolder.Object;
                        if (!String.IsNullOrEmpty(folderPath))
                        {
                            parent = PMZalreTix.Root.FolderService.AddSubFolders(parentFolder.Id, folderPath.Split(Path.DirectorySeparatorChar));
                        }
                        PMZalreTix.Root.FolderService.AddDocument(parent.Id, filePath, LocalizedString.Get("Message.BaseLineComment"),"properties");
                        count++;
                    }
                    else
                    {
                        //Folders
                        string folderPath = filePath.Remove(0, basePath.Length);
                        // A directory entry only creates its folder chain, using the same
                        // base-relative split as for files.
                        PMZalreTix.Root.FolderService.AddSubFolders(parentFolder.Id, folderPath.Split(Path.DirectorySeparatorChar));
                        count++;
                    }

                }

                return count;
            }
            return 0;
        }

        private static System.Collections.IList GetFilesAndFolders(PMBackGroundWorker worker, params object[] args)
        {
            List<string> paths = null;
            if (args.Length == 2)
            {
                IList<string> pathArgs = args[1] as IList<string>;
                if (pathArgs != null)
                {
                    paths = new List<string>();
                    // Expands the chosen paths, with the flag true and the EmptyDirectories
                    // option, into the entries the handler receives. Null is returned when the
                    // arguments are not the folder and path list passed by the constructor.
                    IList<string> finalItems = FileHelper.GetFilesAndDirectories(pathArgs, true, FilesAndDirectoriesOptions.EmptyDirectories);

                    paths.AddRange(finalItems);
                }
            }
            return paths;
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
