/*
 * Builds the delete operation as a ContainerTask of two tasks. A planning SimpleTask gets the
 * group id and selected nodes, and a MultiStepTask then deletes the files and folders.
 */
namespace ZalreTix.Client.PM.Task.Common
{
    using System;
    using System.Collections.Generic;
    using Com.EltaNex.Common.Localization;

    public static class FileFolderDeletingTask
    {
        public static IBaseTask CreateTask(Guid groupId, IList<IPMObject> nodes)
        {
            // The group id is given to both tasks as a separate GROUP_ID parameter, but only this
            // planning task receives the selected nodes.
            SimpleTask task = new SimpleTask()
            {
                Name = "Get items to delete",
                WorkingMethod = WorkerTaskCatalogue.GetItem2Delete,
                OpeningText = LocalizedString.Get("Progress.DeletePlanning"),
                InputParameters =
                {
                    new TaskParameter() { Name = "GROUP_ID", Value = groupId, ParameterType = TaskParameterType.Config},
                    new TaskParameter() { Name = "SELECTED_NODES", Value = nodes, ParameterType = TaskParameterType.Config },
                },
            };

            // DeleteFilesFolders0 is set as the before-method and DeleteFilesFolders as the
            // working method. OpeningText is a fixed literal rather than a localized string.
            MultiStepTask docTask = new MultiStepTask(true)
                                       {
                                           Name = "Delete files or folders",
                                           WorkingMethod = WorkerTaskCatalogue.DeleteFilesFolders,
                                           BeforeWorkingMethod = WorkerTaskCatalogue.DeleteFilesFolders0,
                                           OpeningText = "...",
                                           InputParameters = { new TaskParameter() { Name = "GROUP_ID", Value = groupId, ParameterType = TaskParameterType.Config } },
                                       };

            ContainerTask container = new ContainerTask(task, docTask);
            return container;
        }
    }
}
