using System;
using System.Collections.Generic;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// Manager for multiple managed task. It represents managers _all_ of tasks
    /// </summary>
    public class TaskPlayer
    {
        /// <summary>
        /// Raise event which represents a task is registered to TaskPlayer
        /// </summary>
        public static event EventHandler TaskRegistered;
        /// <summary>
        /// Raises even which represents a task is unregisted form TaskPlayer
        /// </summary>
        public static event EventHandler TaskUnRegistered;
       
        /// <summary>
        /// Represents _all_ of taksks
        /// </summary>
        private static readonly List<IBaseTask> Tasks = new List<IBaseTask>();

        /// <summary>
        /// It is called when task is unregisted.
        /// </summary>
        /// <param name="task"></param>
        private static void OnTaskUnregistered(BaseTask task)
        {
            if (TaskUnRegistered != null) TaskUnRegistered(task, EventArgs.Empty);
        }

        /// <summary>
        /// It is called when a task is registered
        /// </summary>
        /// <returns>whether a handler has taken over the registered task</returns>
        /// <param name="task"></param>
        private static bool OnTaskRegistred(IBaseTask task)
        {
            TaskRegisteredArgs args = new TaskRegisteredArgs();
            if (TaskRegistered != null) TaskRegistered(task, args);
            return args.Handled;
        }

        /// <summary>
        /// Registers the specified task
        /// </summary>
        public static void Register(IBaseTask task)
        {
            if (task == null) return;
            lock (Tasks)
            {
                // The task is added and subscribed before handlers run, so a viewer that takes it
                // over sees it in the register.
                Tasks.Add(task);
                task.TaskComplete += TaskComplete;
                // If no handler set Handled, the task is removed from the register and started
                // immediately. It stays subscribed, and UnRegister removes that subscription on
                // completion.
                if (OnTaskRegistred(task) == false)
                {
                    Tasks.Remove(task); 
                    task.Start(); // run task immediatelly
                }
            }
        }

        /// <summary>
        /// Raised when task is completed. Unregisters the task
        /// </summary>
        private static void TaskComplete(object sender, TaskArgs e)
        {
            // Originator must be a BaseTask; completions from other IBaseTask implementations are
            // not unregistered here.
            UnRegister(e.Originator as BaseTask);
        }

        /// <summary>
        /// Unregisters the specified task
        /// </summary>
        private static void UnRegister(BaseTask task)
        {
            if (task == null) return;

            // The event is raised outside the lock, so handlers cannot deadlock against Register.
            OnTaskUnregistered(task);

            lock (Tasks)
            {
                Tasks.Remove(task);
                task.TaskComplete -= TaskComplete;
            }
        }
    }
}
