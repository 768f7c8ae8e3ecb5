/*
 * Holds the callbacks that tasks plug in as working and before-working methods for drop-in import,
 * archiving, deletion, destruction and undeletion. Tasks share data only through named
 * TaskParameter lists. Collector methods read Config inputs such as SELECTED_NODES, GROUP_ID or
 * Archive file, call the services behind PMZalreTix.Root, and append Item outputs along with
 * Config values such as ROOT_FILE_DROP_IN or an open zip stream. Per-item workers then take one
 * Item value at a time from args.Parameter, and the matching Before method sets the progress text
 * for that item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ICSharpCode.SharpZipLib.Zip;

namespace ZalreTix.Client.PM.Task.Common
{
    public static class WorkerTaskCatalogue
    {
        /// <summary>
        /// Imports one dropped path that was produced by FindFilesFromPaths. It rebuilds the path's
        /// folder chain, taken relative to ROOT_FILE_DROP_IN, under PARENT_FOLDER. A path that no
        /// longer exists, or a missing root parameter, makes it return quietly. PARENT_FOLDER must
        /// be present, because its Value is read without a null check.
        /// </summary>
        public static void AddFileOrFolder(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;
            string path = (string)args.Parameter.Value;
            if (!File.Exists(path) && !Directory.Exists(path))
                return;

            TaskParameter p = FindParameter(task.InputParameters, "ROOT_FILE_DROP_IN");
            if (p == null)
                return;

            string rootPath = (string)p.Value;

            PMFolder parentFolder = (PMFolder)FindParameter(task.InputParameters, "PARENT_FOLDER").Value;
            if (File.Exists(path))
            {
                // Here is a trace with \ as the separator. With root C:\drop and file
                // C:\drop\a\b\f.txt, the directory C:\drop\a\b loses its first 7 characters and
                // becomes \a\b, which splits into "", "a" and "b". A file directly in C:\drop
                // leaves an empty string.
                string pathToCreate = Path.GetDirectoryName(path).Remove(0, rootPath.Length);
                XFolder folderToAddDoc = (XFolder)parentFolder.Object;

                // When the file sits directly in the root, the document goes into the parent
                // folder itself. Otherwise the folder that AddSubFolders returns becomes the
                // target.
                if (!String.IsNullOrEmpty(pathToCreate))
                    folderToAddDoc = PMZalreTix.Root.FolderService.AddSubFolders(
                        parentFolder.Id, pathToCreate.Split(Path.DirectorySeparatorChar));

                PMZalreTix.Root.FolderService.AddDocument(
                    folderToAddDoc.Id, path, LocalizedString.Get("Message.BaseLineComment"), "properties");
                return;
            }

            if (Directory.Exists(path))
            {
                // Directories only create their folder chain. For example, C:\drop\a becomes \a
                // and splits into "" and "a". Files inside the directory arrive as their own
                // items.
                string pathToCreate = path.Remove(0, rootPath.Length);
                PMZalreTix.Root.FolderService.AddSubFolders(parentFolder.Id,
                                                            pathToCreate.Split(Path.DirectorySeparatorChar));
                return;
            }
        }

        /// <summary>
        /// Sets the progress text for AddFileOrFolder. A file shows only its name. A directory
        /// shows its parent path, so C:\drop\a shows C:\drop. A path that has vanished leaves the
        /// text unchanged.
        /// </summary>
        public static void AddFileOrFolder0(TaskParameterArgs args)
        {
            string path = (string)args.Parameter.Value;
            if (!File.Exists(path) && !Directory.Exists(path))
                return;

            args.SetProperty(TaskArgs.Text,
                             !File.Exists(path)
                                 ? LocalizedString.Get(
                                     "Title.DirPane", Path.GetDirectoryName(path))
                                 : LocalizedString.Get(
                                     "Title.FilePane", Path.GetFileName(path)));
        }

        /// <summary>
        /// Expands the SELECTED_PATHS list into one FILE_DROP_IN Item for each file or directory
        /// that FileHelper returns. It only runs on a task named FindFilesFromPaths, compared
        /// without regard to case, and throws ArgumentException otherwise.
        /// </summary>
        public static void FindFilesFromPaths(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;
            if (!task.Name.Equals("FindFilesFromPaths", StringComparison.InvariantCultureIgnoreCase))
                throw new ArgumentException("task");

            IList<string> paths = (IList<string>)FindParameter(task.InputParameters, "SELECTED_PATHS").Value;
            IList<string> retVal = FileHelper.GetFilesAndDirectories(paths, true, FilesAndDirectoriesOptions.OnlyTopLevelDirectory | FilesAndDirectoriesOptions.IncludeFiles);
            foreach (string item in retVal)
                task.OutputParameters.Add(new TaskParameter
                {
                    Name = "FILE_DROP_IN",
                    ParameterType = TaskParameterType.Item,
                    Value = item
                });

            // The root is the parent of the first selected path, so C:\drop\a gives C:\drop.
            // AddFileOrFolder strips this prefix, and an empty path list makes paths[0] throw.
            task.OutputParameters.Add(new TaskParameter
            {
                Name = "ROOT_FILE_DROP_IN",
                Value = Path.GetDirectoryName(paths[0]),
                ParameterType = TaskParameterType.Config
            });
        }

        /// <summary>
        /// Collects deleted objects under the selected nodes. A trash folder or group contributes
        /// every deleted id that the server reports. A trash folder also contributes itself, after
        /// its contents. A trash document contributes only itself, and other node types are
        /// ignored.
        /// </summary>
        public static void GetDeletedItems(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;

            IList<IPMObject> nodesToObliterate = (IList<IPMObject>)FindParameter(
                task.InputParameters, "SELECTED_NODES").Value;

            List<IXObject> items = new List<IXObject>();
            foreach (var pmParent in nodesToObliterate)
                if (pmParent is PMTrashFolder || pmParent is PMGroup)
                {
                    var ids = PMZalreTix.Root.FolderService.GetDeletedItems(pmParent.Id);
                    foreach (var item in ids)
                    {
                        // An id may belong to either a folder or a document, so the folder lookup
                        // is tried first and the document lookup is the fallback. An id that
                        // neither lookup finds is dropped.
                        IXObject obj = PMZalreTix.Root.FolderService.LoadFolderById(item) ??
                            (IXObject)PMZalreTix.Root.DocumentService.LoadDocumentById(item);

                        if (obj != null) items.Add(obj);
                    }

                    if (pmParent is PMTrashFolder)
                    {
                        IXObject node = PMZalreTix.Root.FolderService.LoadFolderById(pmParent.Id);
                        items.Add(node);
                    }
                }
                else if (pmParent is PMTrashDocument)
                {
                    IXObject node = PMZalreTix.Root.DocumentService.LoadDocumentById(pmParent.Id);
                    items.Add(node);
                }

            if (items.Count > 0)
                foreach (var item in items)
                    task.OutputParameters.Add(new TaskParameter
                    {
                        Name = "DELETED_ITEM_FOR_ARCHIVE",
                        ParameterType = TaskParameterType.Item,
                        Value = item
                    });
        }

        /// <summary>
        /// Prepares a group archive by emitting one GROUP_ITEM_ARCHIVE Item for each loadable
        /// document in GROUP_OBJECT. A null group or an empty document list returns before any zip
        /// file is created.
        /// </summary>
        public static void GetItemsForGroupArchive(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;
            PMGroup pmGroup = (PMGroup)FindParameter(task.InputParameters, "GROUP_OBJECT").Value;
            if (pmGroup == null)
                return;
            var ids = PMZalreTix.Root.GroupService.GetAllDocuments(pmGroup.Id);
            if (ids == null || ids.Count == 0)
                return;
            string zipPath = (string)FindParameter(task.InputParameters, "Archive file").Value;

            ZipOutputStream zipStream = CreateZipStream(zipPath);

            foreach (var id in ids)
            {
                XDocument doc = PMZalreTix.Root.DocumentService.LoadDocumentById(id);
                if (doc == null)
                {
                    continue;
                }

                task.OutputParameters.Add(new TaskParameter
                {
                    Name = "GROUP_ITEM_ARCHIVE",
                    ParameterType = TaskParameterType.Item,
                    Value = doc
                });
            }

            // The check covers every Item already in OutputParameters, not only the ones added by
            // this call. With no items, the stream is disposed and any error from disposing is
            // ignored. Otherwise the open stream is handed on as a Config parameter, and the
            // caller becomes responsible for closing it.
            if (task.OutputParameters
                        .Where(param => param.ParameterType == TaskParameterType.Item)
                        .FirstOrDefault() == null)
            {
                try
                {
                    zipStream.Dispose();
                }
                catch { }
            }
            else
            {
                task.OutputParameters.Add(new TaskParameter
                {
                    Name = "Archive file stream",
                    ParameterType = TaskParameterType.Config,
                    Value = zipStream
                });
            }
        }

        /// <summary>
        /// Creates or truncates the file at zipPath and wraps it in a zip stream with compression
        /// level 9, the highest SharpZipLib accepts. If setting the level fails, the stream is
        /// disposed before the exception is rethrown. If File.Create fails, there is nothing to
        /// dispose.
        /// </summary>
        static ZipOutputStream CreateZipStream(string zipPath)
        {
            ZipOutputStream zipStream = null;
            try
            {
                zipStream = new ZipOutputStream(File.Create(zipPath));
                zipStream.SetLevel(9);
                return zipStream;
            }
            catch(Exception)
            {
                if (zipStream != null) zipStream.Dispose();
                throw;
            }           
        }

        /// <summary>
        /// Works like GetDeletedItems, but first opens the target archive from the Archive file
        /// parameter. SELECTED_NODES is cast to List rather than IList here, so any other list type
        /// throws InvalidCastException.
        /// </summary>
        public static void GetDeletedItemsForArchive(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;

            string zipPath = (string)FindParameter(task.InputParameters, "Archive file").Value;
            ZipOutputStream zipStream = CreateZipStream(zipPath);

            IList<IPMObject> nodesToObliterate = (List<IPMObject>)FindParameter(
                 task.InputParameters, "SELECTED_NODES").Value;

            List<IXObject> objects = new List<IXObject>();
            foreach (var pmParent in nodesToObliterate)
                if (pmParent is PMTrashFolder || pmParent is PMGroup)
                {
                    var deletedItemIdS = PMZalreTix.Root.FolderService.GetDeletedItems(pmParent.Id);
                    foreach (var id in deletedItemIdS)
                    {
                        IXObject obj = PMZalreTix.Root.FolderService.LoadFolderById(id) ??
                            (IXObject)PMZalreTix.Root.DocumentService.LoadDocumentById(id);

                        if (obj != null) objects.Add(obj);
                    }

                    if (pmParent is PMTrashFolder)
                    {
                        IXObject obj = PMZalreTix.Root.FolderService.LoadFolderById(pmParent.Id);
                        objects.Add(obj);
                    }
                }
                else if (pmParent is PMTrashDocument)
                {
                    IXObject obj = PMZalreTix.Root.DocumentService.LoadDocumentById(pmParent.Id);
                    objects.Add(obj);
                }

            if (objects.Count > 0)
            {
                foreach (var item in objects)
                    task.OutputParameters.Add(new TaskParameter
                    {
                        Name = "DELETED_ITEM_FOR_ARCHIVE",
                        ParameterType = TaskParameterType.Item,
                        Value = item
                    });
                //close in subsequent task 
                task.OutputParameters.Add(new TaskParameter
                {
                    Name = "Archive file stream",
                    ParameterType = TaskParameterType.Config,
                    Value = zipStream
                });
            }
            else
            {
                // When nothing was found, the empty archive is closed and its file removed through
                // FileHelper.SecureFileDelete, so no zip is left behind.
                zipStream.Dispose();
                FileHelper.SecureFileDelete(zipPath);
            }
        }

        /// <summary>
        /// Sets the progress text for archiving. Only XDocument values get a text; folders and
        /// other values leave it unchanged.
        /// </summary>
        public static void BeforeAddItemsToArchive(TaskParameterArgs args)
        {
            XDocument doc = args.Parameter.Value as XDocument;

            if (doc == null)
                return;

            string txt = string.Format("{0}: {1}",
                LocalizedString.Get("Message.ArchiveInProgress"),
                doc.SEFullPath);
            
            args.SetProperty(TaskArgs.Text, txt);
        }

        /// <summary>
        /// Writes one item into the zip stream taken from this task's Archive file stream input, so
        /// that parameter must be passed on from the collector before this runs. Only documents
        /// that the server reports as complete are saved locally and added.
        /// </summary>
        public static void AddItemsToArchive(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;
            ZipOutputStream zipStream = (ZipOutputStream)FindParameter(task.InputParameters, "Archive file stream").Value;
            XDocument doc = args.Parameter.Value as XDocument;

            if (doc != null)
            {
                if (PMZalreTix.Root.DocumentService.IsDocumentComplete(doc.Id))
                {
                    PMZalreTix.Root.DocumentService.SaveDocumentOnFileSystem(doc.Id);

                    // FileHelper.AddZipFile receives the local file path and the directory part of
                    // SEFullPath as one string joined by a pipe. The document's DateUpdate is
                    // passed along as the entry time.
                    string zipped = doc.FullPath + "|" + Path.GetDirectoryName(doc.SEFullPath);
                    FileHelper.AddZipFile(zipStream, zipped, doc.DateUpdate);
                }
            }

            //re-use parameter
            task.OutputParameters.Add(new TaskParameter
            {
                Name = "DELETED_ITEM_FOR_ARCHIVE",
                ParameterType = TaskParameterType.Item,
                Value = args.Parameter.Value
            });
        }

        /// <summary>
        /// Disposes the shared archive stream once all items are written. Disposing a
        /// ZipOutputStream finishes the archive and closes the file beneath it. A missing parameter
        /// or a failed dispose is only written to the trace, and the task continues.
        /// </summary>
        public static void CloseArchiveStream(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;
            try
            {
                var disp = FindParameter(task.InputParameters, "Archive file stream").Value as IDisposable;
                if (disp != null) disp.Dispose();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns the first parameter whose Name matches, ignoring case under the invariant
        /// culture, or null if none matches. With duplicate names the earliest wins. Many callers
        /// read .Value straight away, which throws if the name is absent.
        /// </summary>
        public static TaskParameter FindParameter(IEnumerable<TaskParameter> taskParameters, string name)
        {
            TaskParameter p = taskParameters.FirstOrDefault(
                param => param.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            return p;
        }

        /// <summary>
        /// Asks the user to confirm deletion of SELECTED_NODES. For several nodes the message shows
        /// the count, and for one node it shows that node's name. With zero nodes a null message is
        /// passed. Only an answer of 0 goes on to look up deletable items.
        /// </summary>
        public static void GetItem2Delete(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;

            List<ZalreTixPair<Guid, XObjectType>> list = new List<ZalreTixPair<Guid, XObjectType>>();
            IList<IPMObject> nodesToBeDeleted = (IList<IPMObject>)FindParameter(
                task.InputParameters, "SELECTED_NODES").Value;

            string confirmMessage = null;
            if (nodesToBeDeleted.Count > 1)
                confirmMessage = LocalizedString.Get("Message.Confirm.DestroyMultiple", nodesToBeDeleted.Count);
            else if (nodesToBeDeleted.Count == 1)
            {
                string nodeName = nodesToBeDeleted[0].Name;
                confirmMessage = LocalizedString.Get("Message.Confirm.Destroy", nodeName);
            }

            if (PMZalreTix.Root.PromptFactory.AskConfirm(confirmMessage, null) == 0)
            {
                foreach (var item in nodesToBeDeleted)
                {
                    // Documents are tested before folders. Nodes that are neither a PMDocument nor
                    // a PMFolder are left out of the server query.
                    if (item is PMDocument)
                        list.Add(new ZalreTixPair<Guid, XObjectType>(item.Id, XObjectType.Document));
                    else if (item is PMFolder)
                        list.Add(new ZalreTixPair<Guid, XObjectType>(item.Id, XObjectType.Folder));
                }

                if (list.Count > 0)
                {
                    // Each returned item becomes the Value, and its Third member becomes the Tag.
                    // DeleteFilesFolders reads that Tag as a string and the Value as a
                    // ZalreTixPair of Guid and XObjectType.
                    var deletableItems = PMZalreTix.Root.FolderService.FindDeletableItems(list);
                    foreach (var item in deletableItems)
                        task.OutputParameters.Add(new TaskParameter
                        {
                            Name = "FILE_OR_FOLDER_TO_DELETE",
                            ParameterType = TaskParameterType.Item,
                            Value = item,
                            Tag = item.Third
                        });
                }
            }
        }

        /// <summary>
        /// Sets the progress text for one deletion using the name from the client cache. An
        /// uncached object shows an empty name. Values that are not an id/type pair leave the text
        /// unchanged.
        /// </summary>
        public static void DeleteFilesFolders0(TaskParameterArgs taskparameter)
        {
            ZalreTixPair<Guid, XObjectType> idType = taskparameter.Parameter.Value as ZalreTixPair<Guid, XObjectType>;
            if (idType != null)
            {
                string name = string.Empty;
                if (idType.Second == XObjectType.Document)
                {
                    PMDocument document = PMZalreTix.Root.GetCachedPMDocument(idType.First);
                    if (document != null)
                        name = document.Name;
                }
                else if (idType.Second == XObjectType.Folder)
                {
                    PMFolder folder = PMZalreTix.Root.GetChachedPMFolder(idType.First);
                    if (folder != null)
                        name = folder.Name;
                }

                taskparameter.SetProperty(TaskArgs.Text, String.Format("{0} : {1}", LocalizedString.Get("Label.Deleting"), name));
            }
        }

        /// <summary>
        /// Deletes one id/type pair from the group in GROUP_ID, which must be present because its
        /// Value is unboxed directly. A null or empty Tag deletes straight away.
        /// </summary>
        public static void DeleteFilesFolders(TaskParameterArgs taskparameter)
        {
            BaseTask task = (BaseTask)taskparameter.Originator;
            ZalreTixPair<Guid, XObjectType> idType = taskparameter.Parameter.Value as ZalreTixPair<Guid, XObjectType>;
            if (idType != null)
            {
                TaskParameter p = FindParameter(task.InputParameters, "GROUP_ID");
                Guid id = (Guid)p.Value;
                string retentionError = taskparameter.Parameter.Tag as string;
                if (!String.IsNullOrEmpty(retentionError))
                {
                    // The object is loaded only to name it in the error message; "???" stands in
                    // when it cannot be found.
                    IXObject root = (idType.Second == XObjectType.Document) ?
                        (IXObject)PMZalreTix.Root.DocumentService.LoadDocumentById(idType.First) :
                        PMZalreTix.Root.FolderService.LoadFolderById(idType.First);

                    string name = root == null ? "???" : root.Name;

                    // The tag "CO" blocks documents only, while "D" blocks any type. Any other tag
                    // value falls through to the delete. The thrown exception stops this item
                    // before Delete is called.
                    if (retentionError == "CO" && idType.Second == XObjectType.Document)
                        throw new Exception(LocalizedString.Get("Error.DeleteCheckOutFile", name));

                    if (retentionError == "D")
                        throw new Exception(LocalizedString.Get("DeleteFolderStart", name));
                }

                PMZalreTix.Root.FolderService.Delete(id, new[] { idType });
            }
        }

        /// <summary>
        /// Sets the progress text from the object's SEFullPath before it is destroyed. Values that
        /// are not an IXObject are skipped.
        /// </summary>
        public static void BeforeDestroyDeletedItem(TaskParameterArgs args)
        {
            IXObject node = args.Parameter.Value as IXObject;
            if (node == null)
                return;

            string txt = string.Format("{0}: {1}", LocalizedString.Get("Label.Deleting"), node.SEFullPath);
            args.SetProperty(TaskArgs.Text, txt);
        }

        /// <summary>
        /// Destroys the object by sending its id to DestroyList in a one-element array. Values that
        /// are not an IXObject do nothing.
        /// </summary>
        public static void DestroyDeletedItem(TaskParameterArgs args)
        {
            IXObject node = args.Parameter.Value as IXObject;
            if (node == null)
                return;

            PMZalreTix.Root.FolderService.DestroyList(new Guid[] { node.Id });
        }

        /// <summary>
        /// Lists every document and folder in the GROUP_ID group as Items for destruction, then
        /// locks the group. DestroyGroupCleanUp is the step that unlocks it.
        /// </summary>
        public static void GetGroupItems(TaskParameterArgs args)
        {
            BaseTask task = (BaseTask)args.Originator;

            Guid groupID = (Guid)FindParameter(task.InputParameters, "GROUP_ID").Value;

            var docs = PMZalreTix.Root.GroupService.GetAllDocuments(groupID);
            var folders = PMZalreTix.Root.GroupService.GetAllFolders(groupID);

            // Union compares the anonymous values by both fields. A guid repeated within one list
            // appears once, but the same guid in both lists stays twice because IsFolder differs.
            // Documents come before folders.
            var objectsToDestroy = docs.Select(guid => new { IsFolder = false, ID = guid })
                .Union(folders.Select(guid => new { IsFolder = true, ID = guid }));

            foreach (var item in objectsToDestroy)
            {
                IXObject node;
                if (item.IsFolder)
                    node = PMZalreTix.Root.FolderService.LoadFolderById(item.ID);
                else
                    node = PMZalreTix.Root.DocumentService.LoadDocumentById(item.ID);

                // Ids that no longer load are skipped, so the item count can be lower than the
                // server's id count.
                if (node == null)
                {
                    continue;
                }

                task.OutputParameters.Add(new TaskParameter
                {
                    Name = "XXX",
                    ParameterType = TaskParameterType.Item,
                    Value = node
                });
            }

            PMZalreTix.Root.GroupService.Lock(groupID);
        }

        /// <summary>
        /// Always sets the progress text, showing "???" when the value is not an IXObject.
        /// </summary>
        public static void BeforeGroupItem(TaskParameterArgs args)
        {
            IXObject node = args.Parameter.Value as IXObject;
            args.SetProperty(TaskArgs.Text,
                string.Format("{0} : {1}", LocalizedString.Get("Label.Deleting"), node == null ? "???" : node.Name));
        }

        /// <summary>
        /// Pauses two seconds before each item, so 50 items take at least 100 seconds. It then
        /// calls PartialDestroy on the document or folder service to match the type; other values
        /// are ignored.
        /// </summary>
        public static void DestroyGroupItem(TaskParameterArgs args)
        {
            System.Threading.Thread.Sleep(2000);

            XDocument doc = args.Parameter.Value as XDocument;
            if (doc != null)
            {
                PMZalreTix.Root.DocumentService.PartialDestroy(doc.Id);
            }
            else
            {
                XFolder folder = args.Parameter.Value as XFolder;
                if (folder == null) return;
                PMZalreTix.Root.FolderService.PartialDestroy(folder.Id);
            }
        }

        /// <summary>
        /// Finishes a group destruction. Once GROUP_ID is found, the group is unlocked whether or
        /// not the run went on. It is dropped only when Continue is true, so a stopped run keeps
        /// the group. Without args, a BaseTask or GROUP_ID, the method returns without unlocking.
        /// </summary>
        public static void DestroyGroupCleanUp(TaskParameterArgs taskparameter)
        {
            if (taskparameter == null || taskparameter.Originator == null) return;
            BaseTask task = (taskparameter.Originator) as BaseTask;
            if (task == null) return;

            TaskParameter groudIDTP = FindParameter(task.InputParameters, "GROUP_ID");
            if (groudIDTP == null) return;

            PMZalreTix.Root.GroupService.UnLock((Guid)groudIDTP.Value);

            if (!taskparameter.Continue)
                return;

            PMZalreTix.Root.GroupService.Drop((Guid)groudIDTP.Value);
        }

        /// <summary>
        /// Restores one deleted object within its own group, sending a one-entry dictionary that
        /// maps its id to a type label chosen by whether ObjectType is Folder.
        /// </summary>
        public static void UndeleteItem(TaskParameterArgs args)
        {
            IXObject pmTree = args.Parameter.Value as IXObject;
            if (pmTree == null)
                return;

            PMZalreTix.Root.FolderService.UndeleteList(pmTree.GroupId,
                                                       new Dictionary<Guid, string>
                                                           {
                                                               {
                                                                   pmTree.Id,
                                                                   pmTree.ObjectType == XObjectType.Folder
                                                                       ? "Folder"
                                                                       : "Docume"
                                                                   }
                                                           });
        }

        public static void BeforeUndeleteItem(TaskParameterArgs args)
        {
            IXObject pmTree = args.Parameter.Value as IXObject;
            if (pmTree == null) return;
            string txt = string.Format("{0}: {1}",
                LocalizedString.Get("Title.Undelete") + ": ", pmTree.SEFullPath);

            args.SetProperty(TaskArgs.Text, txt);
        }
    }
}
