using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// Represents the container task that contains a series of subtask that will be run 
    /// sequentially one after another
    /// </summary>
    public class ContainerTask : BaseTask
    {
        /// <summary>
        /// Constructs new container task from series of sub tasks
        /// </summary>
        /// <param name="tasks">collection of tasks that will be run sequentially</param>
        public ContainerTask(params IBaseTask[] tasks)
            : this((IEnumerable<IBaseTask>)tasks)
        {
        }

        public ContainerTask(IEnumerable<IBaseTask> tasks)
            : base(true)
        {
            // Each element is cast to BaseTask, so a sequence holding any other IBaseTask
            // implementation throws InvalidCastException here, during construction.
            foreach (BaseTask task in tasks)
            {
                LinkedListNode<BaseTask> node = new LinkedListNode<BaseTask>(task);

                children.AddLast(node);

                //Bind the handlers on the task events
                task.TaskBegin += new EventHandler<TaskArgs>(BaseTask_TaskBegin);
                task.TaskComplete += new EventHandler<TaskArgs>(BaseTask_TaskComplete);
                task.ItemProceed += new EventHandler<TaskParameterArgs>(BaseTaskItemProceed);
                task.ItemProcessError += new EventHandler<TaskParameterArgs>(BaseTask_ItemProcessError);
                task.BeforeItemProcessed += new EventHandler<TaskParameterArgs>(BaseTask_BeforeItemProcessed);
                task.TaskPausing += new EventHandler<TaskArgs>(BaseTask_TaskPausing);
            }
            // With an empty sequence children.First is null, so currentTask stays null; Assert
            // below throws before such a container can be used.
            currentTask = children.First;
            Assert();
        }

        /// <summary>
        /// The opening text of the current task
        /// </summary>
        public sealed override string OpeningText
        {
            get
            {
                Assert();
                // Most read-only members delegate to whichever child is current, so their values
                // change as the chain advances.
                return currentTask.Value.OpeningText;
            }
            set
            {
                throw new InvalidOperationException("Cannot set OpeningText on container task");
            }
        }

        /// <summary>
        /// If a subtask is pausing, the container signals pausing as well
        /// </summary>
        private void BaseTask_TaskPausing(object sender, TaskArgs e)
        {
            OnTaskPausing(e);
        }

        /// <summary>
        /// proxy the event through this task
        /// </summary>
        private void BaseTask_BeforeItemProcessed(object sender, TaskParameterArgs e)
        {
            OnBeforeItemProceed(e);
        }

        /// <summary>
        /// proxy the event through this task
        /// </summary>
        private void BaseTask_ItemProcessError(object sender, TaskParameterArgs e)
        {
            OnItemProcessError(e);
        }

        /// <summary>
        /// proxy the event through this task
        /// </summary>
        private void BaseTaskItemProceed(object sender, TaskParameterArgs e)
        {
            OnItemProcessed(e);
        }

        /// <summary>
        /// Detects when task is complete and starts next task
        /// </summary>
        private void BaseTask_TaskComplete(object sender, TaskArgs e)
        {
            BaseTask task = sender as BaseTask;
            // Only completions raised by the child itself advance the chain. A child that forwards
            // a completion from a deeper task, with another originator, is proxied elsewhere but
            // never moves this container to its next step.
            if (null != task && (object)task == (object)e.Originator)
            {
                // proxy the event through this task
                OnTaskComplete(e);

                // Handlers are detached before the next task starts, so a late or repeated
                // completion from a finished child cannot advance the chain a second time.
                task.TaskBegin -= new EventHandler<TaskArgs>(BaseTask_TaskBegin);
                task.TaskComplete -= new EventHandler<TaskArgs>(BaseTask_TaskComplete);
                task.ItemProceed -= new EventHandler<TaskParameterArgs>(BaseTaskItemProceed);
                task.ItemProcessError -= new EventHandler<TaskParameterArgs>(BaseTask_ItemProcessError);
                task.BeforeItemProcessed -= new EventHandler<TaskParameterArgs>(BaseTask_BeforeItemProcessed);
                task.TaskPausing -= new EventHandler<TaskArgs>(BaseTask_TaskPausing);

                // The finished child's output parameters become the next child's input, so data
                // flows along the chain in order.
                StartNextTask(task.OutputParameters);
            }
        }

        /// <summary>
        /// proxy the event through this task
        /// </summary>
        private void BaseTask_TaskBegin(object sender, TaskArgs e)
        {
            OnTaskBegin(e);
        }

        /// <summary>
        /// The current task should be possible to pause
        /// </summary>
        public override bool CanPause
        {
            get
            {
                Assert();
                return currentTask.Value.CanPause;
            }
        }

        /// <summary>
        /// The current task should be possible to cancel 
        /// </summary>
        public override bool CanCancel
        {
            get
            {
                Assert();
                return currentTask.Value.CanCancel;
            }
            set
            {
                throw new InvalidOperationException("CanCancel");
            }
        }

        /// <summary>
        /// See BaseTask.TotalItemsCount
        /// </summary>
        public override int TotalItemsCount
        {
            get
            {
                Assert();
                return currentTask.Value.TotalItemsCount;
            }
        }

        /// <summary>
        /// See BaseTask.CompletedItemsCount
        /// </summary>
        public override int CompletedItemsCount
        {
            get
            {
                Assert();
                return currentTask.Value.CompletedItemsCount;
            }
            protected set
            {
                throw new InvalidOperationException("Cannot set CompletedItemsCount on container task");
            }
        }

        /// <summary>
        /// Asks for pause on current subtask
        /// </summary>
        public override void Pause(bool signal)
        {
            // Base state is updated first, then the request is forwarded only to the current
            // child. Children started later do not inherit the paused state from here.
            base.Pause(signal);

            currentTask.Value.Pause(signal);
        }

        /// <summary>
        /// Asks for continue on current subtask
        /// </summary>
        public override void Continue()
        {
            base.Continue();

            currentTask.Value.Continue();
        }

        /// <summary>
        /// Starts the container task
        /// </summary>
        public override void Start()
        {
            base.Start();

            // The flag makes StartNextTask run the first child instead of advancing past it. It is
            // cleared in finally so a throwing Start cannot leave the container stuck in its
            // first-start state.
            initialStart = true;
            try
            {
                StartNextTask(null);
            }
            finally
            {
                initialStart = false;
            }
        }

        /// <summary>
        /// This method actually starts next task, and signal this instance if completed
        /// </summary>
        private void StartNextTask(IEnumerable<TaskParameter> taskParameters)
        {
            //If this is not the starting of the first task and no more task is left 
            //signal this has completed the work
            if (null == currentTask.Next && false == initialStart)
                OnTaskComplete(new TaskArgs(this));
            else
            {
                #region run next task
                //It is not the first time run and not the last task left
                if (false == initialStart)
                {
                    // switch to next task
                    currentTask = currentTask.Next;
                }
                   
                
                BaseTask task = currentTask.Value; // the current outgoing task

                if (null != taskParameters)
                    task.InputParameters.AddRange(taskParameters);

                // Cleared before the child starts: its completion, on its own thread, may come
                // before Start returns, and must then advance to the next child.
                initialStart = false;
                task.Start(); // start task
                #endregion
            }
        }

        /// <summary>
        /// Stops the container task and end all subtask
        /// </summary>
        public override void Stop()
        {
            // Guarded because a container with no children has a null currentTask. Only the
            // running child is stopped; later children were never started.
            if (children.Count > 0)
                currentTask.Value.Stop();
            base.Stop();
        }

        /// <summary>
        /// Returns the container task in string format
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            foreach (BaseTask task in children)
            {
                // Entries are appended with no separator, e.g. two children A and B give
                // "Name=AName=B".
                builder.AppendFormat("Name={0}", task.Name);
            }

            return builder.ToString();
        }

        #region Unimplemented readonly members

        /// <summary>
        /// Task image is read only
        /// </summary>
        public sealed override Image Image
        {
            get
            {
                return currentTask.Value.Image;
            }
            set
            {
                throw new InvalidOperationException("Image");
            }
        }

        /// <summary>
        /// Task input parameters are read only
        /// </summary>
        public sealed override List<TaskParameter> InputParameters
        {
            get
            {
                return currentTask.Value.InputParameters;
            }
        }

        /// <summary>
        /// Task output parameters are read only
        /// </summary>
        public sealed override List<TaskParameter> OutputParameters
        {
            get
            {
                return currentTask.Value.OutputParameters;
            }
        }

        /// <summary>
        /// Task before working method is read only
        /// </summary>
        public sealed override TaskWorkingMethod BeforeWorkingMethod
        {
            get
            {
                throw new InvalidOperationException("BeforeWorkingMethod");
            }
            set
            {
                throw new InvalidOperationException("BeforeWorkingMethod");
            }
        }

        /// <summary>
        /// Task cleanup method is read only
        /// </summary>
        public sealed override TaskWorkingMethod CleanUpMethod
        {
            get
            {
                throw new InvalidOperationException("CleanUpMethod");
            }
            set
            {
                throw new InvalidOperationException("CleanUpMethod");
            }
        }

        /// <summary>
        /// Task working method is read only
        /// </summary>
        public sealed override TaskWorkingMethod WorkingMethod
        {
            get
            {
                throw new InvalidOperationException("WorkingMethod");
            }
            set
            {
                throw new InvalidOperationException("WorkingMethod");
            }
        }
        #endregion

        #region Private members
        private LinkedListNode<BaseTask> currentTask;
        private readonly LinkedList<BaseTask> children = new LinkedList<BaseTask>();
        private bool initialStart;

        /// <summary>
        /// Asserts that this task is valid
        /// </summary>
        private void Assert()
        {
            // Guards every member that dereferences currentTask; an empty container fails here
            // with a clear message instead of a NullReferenceException.
            if (0 == children.Count) throw new Exception("No task defined");
        }

        #endregion
    }
}
