/*
 * Builds destroy operations as ContainerTasks: one removes a whole group after an optional
 * archive, the other permanently destroys deleted items from a group's trash. Both reuse
 * FileFolderArchivingTask and carry on without the archive when it returns null. The group path
 * gathers items with GetGroupItems and destroys them with DestroyGroupItem. The item path gathers
 * deleted items, through the archive task or GetDeletedItems, before DestroyDeletedItem runs.
 */
namespace ZalreTix.Client.PM.Task.Common
{
using System.Collections;
using System.Collections.Generic;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.Localization;
using Com.DrareNor.Common.Global;
using Local = Com.EltaNex.Common.Localization.LocalizedString;

    public class FileFolderDestroyingTask
    {
        /// <summary>
        /// Passing true for reverseButtons makes the group archive prompt use AskConfirm2, where 0
        /// means skip the backup.
        /// </summary>
        public static IBaseTask CreateDeleteGroupTask(PMGroup group)
        {
            List<IBaseTask> tasks = new List<IBaseTask>();

            // Taches de sauvegarde
            IBaseTask backupTask = FileFolderArchivingTask.CreateTaskForGroup(group, true);
            // A declined or cancelled backup only drops these two entries; the group is still
            // deleted.
            if (backupTask != null)
            {
                tasks.Add(backupTask);
                tasks.Add(SimpleTask.Empty);
            }

            //  #1 : Get items to delete
            IBaseTask getItemToDestroy = new SimpleTask()
                                            {
                                                OpeningText = "Label.GroupDeleting",
                                                WorkingMethod = WorkerTaskCatalogue.GetGroupItems,
                                                InputParameters = { new TaskParameter { Name = "GROUP_ID", Value = group.Id, ParameterType = TaskParameterType.Config } },
                                            };

            //  #2 : Destroy them
            IBaseTask destroyGroupItems = new MultiStepTask()
                                            {
                                                OpeningText = "Label.GroupDeleting",
                                                InputParameters = { new TaskParameter() { Name = "GROUP_ID", Value = group.Id, ParameterType = TaskParameterType.Config } },
                                                BeforeWorkingMethod = WorkerTaskCatalogue.BeforeGroupItem,
                                                WorkingMethod = WorkerTaskCatalogue.DestroyGroupItem, 
                                                CleanUpMethod = WorkerTaskCatalogue.DestroyGroupCleanUp,
                                            };

            // The backup tasks, when present, come first, so gathering and destroying follow them
            // in the list.
            tasks.AddRange(new [] { getItemToDestroy, destroyGroupItems });

            ContainerTask task = new ContainerTask(tasks);
            return task;
        }

        /// <summary>
        /// Returns null when the trash is empty or the user does not confirm with 0. Otherwise the
        /// result always contains a gathering task followed by DestroyDeletedItem, whether or not
        /// an archive was chosen.
        /// </summary>
        public static IBaseTask CreateDestroyItemsTask(IXGroup group, IList<IPMObject> nodes)
        {
            // A group with nothing in its trash shows an info message and yields null, before any
            // confirmation is asked.
            if (!PMZalreTix.Root.FolderService.ContainsDeleted(group.Id))
            {
                PMZalreTix.Root.PromptFactory.ShowInfo("Message.EmptyRecycleBin", null, new string[0]);
                return null;
            }
            // #0 -> Ask Confirmation
            if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_suppr_msg", null, new string[0]) == 0)
            {
                // #1 -> Archive files or folders and ask if it is necessary
                IBaseTask backupTask = FileFolderArchivingTask.CreateTaskForDeletedItems(group, nodes);

                // If no files or folders to archive
                if (backupTask == null)
                {
                    // #2 must get deleted items
                    backupTask = new SimpleTask()
                       {
                           Name = "Get deleted items",
                           OpeningText = LocalizedString.Get("Message.DeletingInProgress"),
                           WorkingMethod = WorkerTaskCatalogue.GetDeletedItems,
                           InputParameters =
                           {
                               new TaskParameter() { Name = "GROUP_OBJECT", ParameterType = TaskParameterType.Config, Value = group },
                               new TaskParameter() { Name = "SELECTED_NODES", ParameterType = TaskParameterType.Config, Value = nodes },
                           }
                       };
                }

                // #3 -> Destroy items
                var destroyTask = new MultiStepTask()
                {
                    Name = "Destroy file or folder",
                    WorkingMethod = WorkerTaskCatalogue.DestroyDeletedItem,
                    BeforeWorkingMethod = WorkerTaskCatalogue.BeforeDestroyDeletedItem,
                };

                // The fallback task carries the same group and nodes as the archive variant but no
                // file name. The destroy task declares no parameters or clean-up of its own.
                ContainerTask task = new ContainerTask(backupTask, destroyTask);
                return task;
            }
            return null;
        }
    }

}
