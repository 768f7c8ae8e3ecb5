using System;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// Data for event args for Task parameter related events (WorkingMethod, CleanUpMethod and so on)
    /// </summary>
    public class TaskParameterArgs:TaskArgs
    {
        /// <summary>
        /// Task parameter that is being processed
        /// </summary>
        public TaskParameter Parameter { get; private set; }
        /// <summary>
        /// Error that occurred during the execution of item
        /// </summary>
        public Exception Error { get; private set; }
        /// <summary>
        /// Can be used to control if the task should continue with processing of items.
        /// </summary>
        public bool Continue { get; set; }
        /// <summary>
        /// Represents whether wants to continue always without proceed any event
        /// </summary>
        public bool AlwaysContinue { get; set; }
        public TaskParameterArgs(TaskParameter parameter, Exception exception, IBaseTask originator)
            : base(originator)
        {
            Parameter = parameter;
            Error = exception;
            // Defaults to true; MultiStepTask overrides it to false on errors so processing stops
            // unless a handler opts in.
            Continue = true;
        }
    }
}
