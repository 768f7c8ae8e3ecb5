/*
 * Builds the undelete job once the user confirms. A lookup step runs
 * WorkerTaskCatalogue.GetDeletedItems over the selected nodes, and a multi-step task runs
 * BeforeUndeleteItem and UndeleteItem on each item. Both steps are wrapped in one ContainerTask.
 */
using System.Collections.Generic;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;

namespace ZalreTix.Client.PM.Task.Common
{
    static class UndeletingTask
    {
        public static IBaseTask Create(IXGroup group, IList<IPMObject> nodes)
        {
            // Any non-zero answer from AskConfirm returns null without building a task, so callers
            // must handle a null result.
            if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_msg", null) != 0) 
                return null;

            SimpleTask getDeletedItemsTask = new SimpleTask
            {
                Name = "Get deleted items",
                OpeningText = LocalizedString.Get("Message.DeletingInProgress"),
                WorkingMethod = WorkerTaskCatalogue.GetDeletedItems,
                InputParameters =
                {
                    new TaskParameter
                    {
                        // Both values are Config parameters. GetDeletedItems reads SELECTED_NODES
                        // and emits one Item output parameter for each deleted object it can load.
                        Name="GROUP_OBJECT",
                        ParameterType=TaskParameterType.Config,
                        Value=group
                    },
                    new TaskParameter{
                        Name = "SELECTED_NODES", ParameterType=TaskParameterType.Config, Value=nodes
                    }
                }
            };

            MultiStepTask multipleTask = new MultiStepTask
            {
                Name = "UNDELETE", 
                WorkingMethod = WorkerTaskCatalogue.UndeleteItem,
                BeforeWorkingMethod = WorkerTaskCatalogue.BeforeUndeleteItem,
            };


            return new ContainerTask(getDeletedItemsTask, multipleTask);
        }
    }
}
