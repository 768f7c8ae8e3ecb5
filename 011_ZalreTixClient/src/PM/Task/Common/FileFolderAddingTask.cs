/*
 * Builds the drop-to-add operation as three tasks handed to one ContainerTask. The first expands
 * the dropped paths, the second adds the resulting files and folders under a parent folder, and
 * the third shows a final prompt. Each step gets its input through named Config parameters:
 * SELECTED_PATHS for the first and PARENT_FOLDER for the second. No step receives both.
 */
namespace ZalreTix.Client.PM.Task.Common
{
    using System.Windows.Forms;
    using Com.EltaNex.Common.Localization;
    using System.Collections.Generic;

    public class FileFolderAddingTask
    {
        private static TaskWorkingMethod fe = null;
        
        /// <summary>
        /// The path list and folder are stored by reference in the parameters. The adding step uses
        /// AddFileOrFolder0 as its before-method and AddFileOrFolder as its working method.
        /// </summary>
        public static IBaseTask CreateTask(PMFolder folder, IList<string> paths)
        {
            // #1 -> Select files & folders
            SimpleTask findFilesTask = new SimpleTask()
                                        {
                                            Name = "FindFilesFromPaths",
                                            WorkingMethod = new TaskWorkingMethod(WorkerTaskCatalogue.FindFilesFromPaths),
                                            OpeningText = LocalizedString.Get("Progress.AddPlanning"),
                                            InputParameters = { new TaskParameter() { Name = "SELECTED_PATHS", Value = paths, ParameterType = TaskParameterType.Config } },
                                        };

            // #2 -> check selected data
            MultiStepTask checkTask = new MultiStepTask(true)
                                        {
                                            Name = "Add (dropped) Files and folders",
                                            WorkingMethod = new TaskWorkingMethod(WorkerTaskCatalogue.AddFileOrFolder),
                                            BeforeWorkingMethod = new TaskWorkingMethod(WorkerTaskCatalogue.AddFileOrFolder0), 
                                            OpeningText = "...",
                                            InputParameters = { new TaskParameter() { Name = "PARENT_FOLDER", Value = folder, ParameterType = TaskParameterType.Config } },
                                        };

            // #3 -> Ask for synchronization
            const string askForSynchronizationTaskName = "ASK_FOR_SYNCHRONIZATION_ON_NEWLY_CREATED_ITEMS";
            // This last step cannot be cancelled and ignores its args. It only calls ShouldAsk
            // with the check-in confirmation keys and reads nothing back.
            SimpleTask askForSynchronizationTask = new SimpleTask()
                                                    {
                                                        Name = askForSynchronizationTaskName,
                                                        CanCancel = false,
                                                        WorkingMethod = new TaskWorkingMethod(args =>
                                                        {
                                                            PMZalreTix.Root.PromptFactory.ShouldAsk("AskFor.CheckInConfirm", "AskFor.CheckInConfirm", "Message.CheckInConfirm", true);
                                                        })
                                                    };

            // The steps are passed in the order find, add, prompt.
            ContainerTask container = new ContainerTask(findFilesTask, checkTask, askForSynchronizationTask);
            return container;
        }
    }
}
