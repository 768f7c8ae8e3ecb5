using System;
using ZalreTix.Remote.Dto;
using System.Windows.Forms;
using ZalreTix.Client.Commands;
using System.Drawing;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// work flow task
    /// </summary>
    public interface IBaseTask
    {
        /// <summary>
        /// dalay time in second before remove from the list
        /// </summary>
        int DelayBeforeRemove { get; }
        /// <summary>
        /// text of the current item
        /// </summary>
        string OpeningText { get; set; }
        /// <summary>
        /// progress of this task in pourcentage
        /// </summary>
        int Progress { get;}
        /// <summary>
        /// number of item on which the work was done 
        /// </summary>
        int CompletedItemsCount { get; }
        /// <summary>
        /// number of item to be processed
        /// </summary>
        int TotalItemsCount { get; }
        /// <summary>
        /// name/description of this task
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// icon repreentative for this task
        /// </summary>
        Image Image { get; set; }
        /// <summary>
        /// current task state
        /// </summary>
        TaskState State { get; }
        /// <summary>
        /// a flag, false indicate that the task can not be paused.
        /// </summary>
        bool CanPause { get; }
        /// <summary>
        /// a flag, false indicate that the task can not be canceled
        /// </summary>
        bool CanCancel { get; set; }
        /// <summary>
        /// stop this task
        /// </summary>
        void Stop();
        /// <summary>
        /// start this task
        /// </summary>
        void Start();
        /// <summary>
        /// pause this task
        /// </summary>
        /// <param name="signal">true means to put the thread in wait mode</param>
        void Pause(bool signal);
        /// <summary>
        /// continue this task
        /// </summary>
        void Continue();
       
        /// <summary>
        /// in progress
        /// </summary>
        event EventHandler<TaskParameterArgs> ItemProceed;
        /// <summary>
        /// trigered once the task is completed
        /// </summary>
        event EventHandler<TaskArgs> TaskComplete;
        /// <summary>
        /// trigered before the task is started 
        /// </summary>
        event EventHandler<TaskArgs> TaskBegin;
        /// <summary>
        /// triggered when task is about to be in pause
        /// </summary>
        event EventHandler<TaskArgs> TaskPausing;
        /// <summary>
        /// triggered before a work will be done on an item
        /// </summary>
        event EventHandler<TaskParameterArgs> BeforeItemProcessed;
        /// <summary>
        /// triggered when an error occur during work done on an item
        /// </summary>
        event EventHandler<TaskParameterArgs> ItemProcessError;
    }

    /// <summary>
    /// Wellknown task name
    /// </summary>
    public static class WellKnownTaskName
    {
        /// <summary>
        ///  DELETE: UNDELETE
        /// </summary>
        public const string UNDELETE = "UNDELETE";

        /// <summary>
        /// DELETE: GET ITEM TO UNDELETE
        /// </summary>
        public const string GET_ITEM_2_UNDELETE = "Get item for undelete";

         /// <summary>
        /// Check in task
        /// </summary>
        public const string CHECK_IN = "CHECK IN";

        /// <summary>
        /// ask for synchronization
        /// </summary>
        public const string AskForSynchronizationTask = "Ask for synchronization task";

        /// <summary>
        /// EmptyTask
        /// </summary>
        public const string EMPTY_TASK = "Empty task";

        /// <summary>
        /// DELETE: GET_DELETED_ITEMS
        /// </summary>
        public const string GET_DELETED_ITEMS = "Get deleted items";

        /// <summary>
        /// DESTROY: Destroy file or folder
        /// </summary>
        public const string DESTROY_FILE_FOLDER = "Destroy file or folder";

        /// <summary>
        /// DELETE: ARCHIVE
        /// </summary>
        public const string ARCHIVE_ITEMS = "Archive item";

        /// <summary>
        /// DELETE: GET_DELETED_ITEMS_FOR_ARCHIVE
        /// </summary>
        public const string GET_DELETED_ITEMS_FOR_ARCHIVE = "Get deleted items for archive";

        /// <summary>
        /// DELETE: DELETE
        /// </summary>
        public const string DELETE_FILES_FOLDERS = "Delete files or folders";

        /// <summary>
        /// DELETE: GET_ITEMS_2_DELETE
        /// </summary>
        public const string GET_ITEMS_2_DELETE = "Get items to delete";

        /// <summary>
        /// ADD: ADD_DROPED_FILES_FOLDERS
        /// </summary>
        public const string ADD_DROPED_FILES_FOLDERS = "Add (dropped) Files and folders";

        /// <summary>
        /// Task name for finding files from the given paths; unlike most names here it has no
        /// spaces.
        /// </summary>
        public const string FIND_FILES_FROM_PATHS = "FindFilesFromPaths";
    }

    /// <summary>
    /// task method delegate
    /// </summary>
    /// <param name="taskParameter"></param>
    public delegate void TaskWorkingMethod(TaskParameterArgs taskParameter);

    /// <summary>
    /// Wellknown task parameter names
    /// </summary>
    public static class WellknownParametersName
    {
        /// <summary>
        /// document
        /// </summary>
        public const string DOCUMENT = "DOCUMENT";
        /// <summary>
        /// used for deleting items archive. return a list of group items to archive
        /// </summary>
        public const string GET_GROUP_ITEMS_FOR_ARCHIVE = "GET_GROUP_ITEMS_FOR_ARCHIVE";
        /// <summary>
        /// used for deleting items archive. the archive delete per group
        /// </summary>
        public const string GROUP_ITEM_ARCHIVE = "GROUP_ITEM_ARCHIVE";
        /// <summary>
        /// archive file path
        /// </summary>
        public const string ARCHIVE_FILE = "Archive file";
        /// <summary>
        /// the archive file body in which the item will be added. 
        /// in archive mode, we archkive item sequencially
        /// </summary>
        public const string ARCHIVE_FILE_STREAM = "Archive file stream";
        /// <summary>
        /// used for deleting items archive. the item to archive
        /// </summary>
        public const string ITEM_FOR_ARCHIVE = "DELETED_ITEM_FOR_ARCHIVE";
        /// <summary>
        /// group
        /// </summary>
        public const string GROUP = "GROUP_OBJECT";
        /// <summary>
        /// file or folder to delete
        /// </summary>
        public const string FILE_FOLDER_2_DELETE = "FILE_OR_FOLDER_TO_DELETE";
        /// <summary>
        /// array for IPMObject
        /// </summary>
        public const string SELECTED_NODES = "SELECTED_NODES";
        /// <summary>
        /// groudId for file dropped in
        /// </summary>
        public const string GROUP_ID = "GROUP_ID";
        /// <summary>
        /// Root directory where files and folders where droped in
        /// </summary>
        public const string ROOT_FILE_DROPED_IN = "ROOT_FILE_DROP_IN";
        /// <summary>
        /// Selected file and or folder paths
        /// </summary>
        public const string SELECTED_PATHS = "SELECTED_PATHS";
        /// <summary>
        /// The parent folder in the ZalreTix
        /// </summary>
        public const string PRIRORO_PARENT_FOLDER = "PARENT_FOLDER";
        /// <summary>
        /// File dropped by user into ZalreTix 
        /// </summary>
        public const string FILE_DROPED_IN = "FILE_DROP_IN";
     }

    /// <summary>
    /// the type of a task's parameter
    /// </summary>
    public enum TaskParameterType
    { 
        /// <summary>
        /// a parameter is some configuration attribute used during a task work
        /// </summary>
        Config,
        /// <summary>
        /// an item is an object, it will be processed during the task work
        /// </summary>
        Item
    }

    /// <summary>
    /// the state of a task
    /// </summary>
    public enum TaskState
    {
        /// <summary>
        /// when a task is running
        /// </summary>
        Running,
        /// <summary>
        /// when a task is paused, it still in memory but inactive
        /// </summary>
        Paused,
        /// <summary>
        /// when a task is stopped, the only way to use it is to reset it
        /// </summary>
        Stopped
    }
    }
