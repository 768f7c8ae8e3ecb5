/*
 * Builds archive tasks that save items to a .zip file the user picks, either for a whole group or
 * for selected deleted items. Both methods first confirm, then show a save box, and return null if
 * either is declined, so callers must treat null as no archive. On success each returns a
 * ContainerTask with two parts. A SimpleTask gathers the items, given the group and target file
 * name as Config parameters. A MultiStepTask then writes them, with CloseArchiveStream as its
 * clean-up.
 */
namespace ZalreTix.Client.PM.Task.Common
{
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using ZalreTix.Remote;
using Com.DrareNor.Common.Global;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM.Task;

    public class FileFolderArchivingTask
    {
        public static IBaseTask CreateTaskForGroup(PMGroup group, bool reverseButtons)
        {
            // reverseButtons picks both the prompt and which answer means no. With AskConfirm2 a
            // result of 0 cancels; with AskConfirm a result of 1 cancels.
            if (reverseButtons)
            {
                if (PMZalreTix.Root.PromptFactory.AskConfirm2(LocalizedString.Get("Message.Confirm.ArchiveGrp", group.Name), null, new string[0]) == 0)
                    return null;
            }
            else
            {
                if (PMZalreTix.Root.PromptFactory.AskConfirm(LocalizedString.Get("Message.Confirm.ArchiveGrp", group.Name), null, new string[0]) == 1)
                    return null;
            }
            PromptFactory promptFactory = PMZalreTix.Root.PromptFactory;
            string extension = ".zip";
            string id = "Title.Archive";
            FileBox dialog = promptFactory.CreateSaveBox(extension, id);
            // Any non-zero dialog result returns null before any task is built.
            if (dialog.ShowDialog(null) != 0)
            {
                return null;
            }
            // The chosen file name is passed only as the Archive file parameter of this gathering
            // task. The writing task declares no parameters of its own.
            SimpleTask getItemsTask = new SimpleTask()
            {
                Name = "GET_GROUP_ITEMS_FOR_ARCHIVE",
                OpeningText = LocalizedString.Get("Message.ArchiveInProgress"),
                WorkingMethod = WorkerTaskCatalogue.GetItemsForGroupArchive,
                InputParameters =
                {
                    new TaskParameter() { Name = "GROUP_OBJECT", ParameterType = TaskParameterType.Config, Value = @group },
                    new TaskParameter() { Name = "Archive file", ParameterType = TaskParameterType.Config, Value = dialog.FileName },
                }
            };
            MultiStepTask doTask = new MultiStepTask()
            {
                Name = "Archive item",
                BeforeWorkingMethod = WorkerTaskCatalogue.BeforeAddItemsToArchive,
                WorkingMethod = WorkerTaskCatalogue.AddItemsToArchive,
                CleanUpMethod = WorkerTaskCatalogue.CloseArchiveStream,
            };
            return new ContainerTask(new IBaseTask[] { getItemsTask, doTask });
        }

        /// <summary>
        /// The destroy flow calls this and treats a null result as a request to destroy without
        /// archiving.
        /// </summary>
        public static IBaseTask CreateTaskForDeletedItems(IXGroup group, IList<IPMObject> nodes)
        {
            // Here a result of 0 from AskConfirm2 skips archiving.
            if (PMZalreTix.Root.PromptFactory.AskConfirm2("Message.Confirm.Archive", null, new string[0]) == 0)
            {
                return null;
            }
            FileBox dialog = PMZalreTix.Root.PromptFactory.CreateSaveBox(".zip", "Title.Archive");
            if (dialog.ShowDialog(null) != 0)
            {
                return null;
            }
            // Besides the group and file name, this variant passes the selected nodes so the
            // gathering method can work from the selection.
            SimpleTask getItemsTask = new SimpleTask()
            {
                Name = "Get deleted items for archive",
                OpeningText = LocalizedString.Get("Message.ArchiveInProgress"),
                WorkingMethod = new TaskWorkingMethod(WorkerTaskCatalogue.GetDeletedItemsForArchive),
                InputParameters =
                {
                    new TaskParameter() { Name = "GROUP_OBJECT", ParameterType = TaskParameterType.Config, Value = @group },
                    new TaskParameter() { Name = "SELECTED_NODES", ParameterType = TaskParameterType.Config, Value = nodes },
                    new TaskParameter() { Name = "Archive file", ParameterType = TaskParameterType.Config, Value = dialog.FileName },
                }
            };
            MultiStepTask doTask = new MultiStepTask()
            {
                Name = "Archive item",
                BeforeWorkingMethod = new TaskWorkingMethod(WorkerTaskCatalogue.BeforeAddItemsToArchive),
                WorkingMethod = new TaskWorkingMethod(WorkerTaskCatalogue.AddItemsToArchive),
                CleanUpMethod = WorkerTaskCatalogue.CloseArchiveStream,
            };
            return new ContainerTask(new IBaseTask[] { getItemsTask, doTask });
        }
    }
}
