using System;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using System.Collections.Generic;

using Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// Base task.
    /// </summary>
    public class BaseTask : IBaseTask
    {
        #region Member variables

        private EventHandler<TaskArgs> taskBegin;
        private EventHandler<TaskArgs> taskPausing;
        private EventHandler<TaskParameterArgs> itemProcessError;
        private EventHandler<TaskArgs> taskComplete;
        private EventHandler<TaskParameterArgs> itemProceed;
        private EventHandler<TaskParameterArgs> beforeItemProceed;
        /// <summary>Delay for displaying the task before removing it</summary>
        private int delayBeforeRemove;
        private string openingText;
        /// <summary>
        /// Both lists are created once and returned by reference, so callers fill or read the same
        /// instance the task uses.
        /// </summary>
        private readonly List<TaskParameter> outputParameters = new List<TaskParameter>();
        private readonly List<TaskParameter> inputParameters = new List<TaskParameter>();
        private int completedItemsCount;
        private TaskWorkingMethod workingMethod;
        private TaskWorkingMethod cleanUpMethod;
        private TaskWorkingMethod beforeWorkingMethod;
        private string name;
        private Image image;
        private TaskState state;
        private bool canPause;

        /// <summary>Used to pause the running state of the worker process.</summary>
        protected readonly ManualResetEvent PauseContinueflags = new ManualResetEvent(true);
        /// <summary>
        /// Tasks are cancellable unless told otherwise.
        /// </summary>
        private bool canCancel = true;

        #endregion

        #region getter/setter

        /// <summary>
        /// Gets or sets the delay before displaying the task view from its completion.
        /// </summary>
        /// <value>The delay before removing the task.</value>
        public int DelayBeforeRemove
        {
            get { return delayBeforeRemove; }
            // No range check is made, so a negative value is stored as given.
            set { delayBeforeRemove = value; }
        }

        /// <summary>
        /// Gets or sets the openning text.
        /// </summary>
        /// <value>The openning text.</value>
        public virtual string OpeningText
        {
            get { return openingText; }
            set { openingText = value; }
        }

        /// <summary>
        /// Gets the input parameters which are parameters that should be provided to the task before launching it.
        /// </summary>
        public virtual List<TaskParameter> InputParameters { get { return inputParameters; } }

        /// <summary>
        /// Gets the output parameters witch are parameters returned from the task after task completion.
        /// </summary>
        /// <value>The get output parameters.</value>
        public virtual List<TaskParameter> OutputParameters { get { return outputParameters; } }

        /// <summary>
        /// Gets the progress for this task.
        /// If the progress cannot be determined, it should rather return -1.
        /// </summary>
        public int Progress
        {
            get
            {
                int totalCount = TotalItemsCount;

                // A total of zero or less means progress is unknown and is reported as -1.
                if (totalCount <= 0)
                    return -1;
                else
                {
                    // Ceiling rounds any partial percent up, so the first finished item already
                    // shows progress. For example, 1 of 200 gives 0.5, reported as 1, and 3 of 7
                    // gives 42.86, reported as 43. The float multiply avoids integer division
                    // truncating to 0. Nothing caps the result at 100 if the completed count
                    // passes the total.
                    return (CompletedItemsCount <= 0) ? 0 : (int)Math.Ceiling(CompletedItemsCount * 100f / TotalItemsCount);
                }
            }
        }

        /// <summary>
        /// Gets or sets the completed items count.
        /// </summary>
        /// <value>The completed items count.</value>
        public virtual int CompletedItemsCount
        {
            get { return completedItemsCount; }
            protected set { completedItemsCount = value; }
        }

        /// <summary>
        /// Gets the total items count.
        /// </summary>
        /// <value>The total items count.</value>
        public virtual int TotalItemsCount
        {
            // The base class has no item total, so Progress reports -1 unless a subclass overrides
            // this.
            get { return 0; }
        }

        /// <summary>Gets or sets the working method called when proceed into actual work.</summary>
        public virtual TaskWorkingMethod WorkingMethod
        {
            get { return workingMethod; }
            set { workingMethod = value; }
        }

        /// <summary>Gets or sets the clean up method called once task completed before task removed.</summary>
        public virtual TaskWorkingMethod CleanUpMethod
        {
            get { return cleanUpMethod; }
            set { cleanUpMethod = value; }
        }

        /// <summary>
        /// Gets or sets the working method called just before actual work proceed.
        /// Returns true if need to call working process.
        /// </summary>
        public virtual TaskWorkingMethod BeforeWorkingMethod
        {
            get { return beforeWorkingMethod; }
            set { beforeWorkingMethod = value; }
        }

        /// <summary>Gets or sets the name.</summary><value>the task name.</value>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>Gets or sets the image.</summary><value>the image used to pass to control's backgroundimage</value>
        public virtual Image Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>Gets or sets the state.</summary><value>the current state of the task.</value>
        public TaskState State
        {
            get { return state; }
            protected set { state = value; }
        }

        /// <summary><c>true</c> if this task item can be paused; , otherwise <c>false</c>.</summary>
        public virtual bool CanPause
        {
            get { return canPause; }
            // The setter is private, so pausability is fixed by the constructor. The parameterless
            // constructor leaves it false.
            private set { canPause = value; }
        }

        /// <summary><c>true</c> if this task item can be canceled, otherwise <c>false</c>.</summary>
        public virtual bool CanCancel
        {
            get { return this.canCancel; }
            set { this.canCancel = value; }
        }

        #endregion

        #region event handler

        /// <summary>Occurs when [task begin].</summary>
        public event EventHandler<TaskArgs> TaskBegin
        { add { taskBegin += value; } remove { taskBegin -= value; } }

        /// <summary>Occurs when [task pausing].</summary>
        public event EventHandler<TaskArgs> TaskPausing
        { add { taskPausing += value; } remove { taskPausing -= value; } }

        /// <summary>Occurs when [item process error].</summary>
        public event EventHandler<TaskParameterArgs> ItemProcessError
        { add { itemProcessError += value; } remove { itemProcessError -= value; } }

        /// <summary>Occurs when [task complete].</summary>
        public event EventHandler<TaskArgs> TaskComplete
        { add { taskComplete += value; } remove { taskComplete -= value; } }

        /// <summary>Occurs when [item proceed].</summary>
        public event EventHandler<TaskParameterArgs> ItemProceed
        { add { itemProceed += value; } remove { itemProceed -= value; } }

        /// <summary>Occurs when [before item processed].</summary>
        public event EventHandler<TaskParameterArgs> BeforeItemProcessed
        { add { beforeItemProceed += value; } remove { beforeItemProceed -= value; } }

        /// <summary>Raises the task pausing event.</summary> <param name="args">The <see cref="TaskArgs"/> instance containing the event data.</param>
        protected void OnTaskPausing(TaskArgs args)
        {
            if (taskPausing != null)
                taskPausing(this, args);
        }

        /// <summary>Raises the task complete event.</summary>
        /// <param name="args">The <see cref="TaskArgs"/> instance containing the event data.</param>
        protected void OnTaskComplete(TaskArgs args)
        {
            try
            {
                // Only the task named as originator stops itself. Args carrying another task as
                // originator leave this state alone. A task already stopped, or in any other
                // state, is not changed.
                if ((State == TaskState.Running || State == TaskState.Paused)
                    && ReferenceEquals(this, args.Originator) /* the real task to stop here */)
                    State = TaskState.Stopped; // Auto stop once complete the task, if task state is not stopped manull yet.

                // Handlers run after the state change, so they see Stopped. If one handler throws,
                // the later ones in the list are skipped. The exception is only traced, so
                // completion never throws to the caller.
                if (taskComplete != null)
                    taskComplete(this, args);
            }
            catch (Exception e)
            { Trace.WriteLine(e.ToString()); }
        }

        /// <summary>
        /// Called when a processing item item processed.
        /// </summary>
        /// <param name="args">The <see cref="TaskParameterArgs"/> instance containing the event data.</param>
        protected void OnItemProcessed(TaskParameterArgs args)
        {
            if (itemProceed != null) itemProceed(this, args);
        }

        /// <summary>
        /// Called before proceeding into an actual item working process.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        protected void OnBeforeItemProceed(TaskParameterArgs args)
        {
            if (beforeItemProceed != null) beforeItemProceed(this, args);
        }

        /// <summary>
        /// Called when an error occured when prcessing a sub item.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        /// <returns><c>true</c> if need to continue at this point; <c>false</c> otherwise.</returns>
        protected bool OnItemProcessError(TaskParameterArgs args)
        {
            if (itemProcessError != null) itemProcessError(this, args);

            // Either flag keeps processing going. Handlers decide by setting them on the shared
            // args. With no subscriber, the flags are returned as the caller set them.
            return args.AlwaysContinue || args.Continue;
        }

        /// <summary>
        /// Called when staring a task.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        protected void OnTaskBegin(TaskArgs args)
        {
            if (taskBegin != null) taskBegin(this, args);
        }

        #endregion

        #region public functions

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTask"/> class.
        /// </summary>
        public BaseTask()
        {
            // The other constructor chains through this one, so every instance gets this delay
            // unless it is set later.
            DelayBeforeRemove = 2000;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTask"/> class.
        /// </summary>
        /// <param name="canPause">if set to <c>true</c> [can pause].</param>
        public BaseTask(bool canPause)
            : this()
        {
            this.CanPause = canPause;
            // Stopped is the only state from which Start succeeds.
            this.State = TaskState.Stopped;
        }

        /// <summary>
        /// Stops the task.
        /// </summary>
        public virtual void Stop()
        {
            State = TaskState.Stopped;
        }

        /// <summary>
        /// Starts the task.
        /// </summary>
        public virtual void Start()
        {
            // Start is only allowed from Stopped. The parameterless constructor does not set
            // State, so only the other constructor guarantees a startable task.
            if (State != TaskState.Stopped) throw new InvalidStateException(String.Format("The task {0} cannot be started",
                StringUtilities.Genuine(Name)));

            State = TaskState.Running;
            // State is set before the event is raised, so TaskBegin handlers see Running.
            OnTaskBegin(new TaskArgs(this));
        }

        /// <summary>
        /// Pauses the task.
        /// </summary>
        /// <param name="signal">if set to <c>true</c> [signal].</param>
        public virtual void Pause(bool signal)
        {
            // Pausing depends only on CanPause. The current state is not checked here.
            if (!CanPause)
                throw new InvalidStateException(String.Format("The task {0} cannot be paused", StringUtilities.Genuine(Name)));

            State = TaskState.Paused;
            // With signal false, the state still becomes Paused but TaskPausing is not raised.
            if (signal) OnTaskPausing(new TaskArgs(this));
        }

        /// <summary>Resumes the task.</summary>
        public virtual void Continue()
        {
            if (!CanPause)
                throw new InvalidStateException(String.Format("Resume not supported on task {0}",
                    StringUtilities.Genuine(Name)));

            // Resume is allowed only from Paused. A stopped task must go through Start instead,
            // which also raises TaskBegin.
            if (State != TaskState.Paused) throw new InvalidStateException(String.Format("The task {0} cannot be continued",
                StringUtilities.Genuine(Name)));

            State = TaskState.Running;
        }

        #endregion
    }
}
