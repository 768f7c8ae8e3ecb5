using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// Represents background task that can report its progress and can be aborted as well
    /// </summary>
    public sealed class MultiStepTask : BaseTask
    {
        /// <summary>
        /// Constructs new task and indicate such that it can be paused and each step can be paused
        /// </summary>
        public MultiStepTask()
            : base(true)
        {
        }

        public MultiStepTask(bool canPause)
            : base(canPause)
        {
        }

        /// <summary>
        /// Starts the task
        /// </summary>
        public override void Start()
        {
            base.Start();

            //Starts doing the real work this task is for
            workerThread = new Thread(Core) { IsBackground = true };
            workerThread.Start();
        }

        /// <summary>
        /// Stops the task
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            try
            {
                if (null != workerThread)
                {
                    // Thread.Abort raises ThreadAbortException inside Core, whose finally block
                    // then skips TaskComplete, so only this method reports completion for
                    // one stop.
                    workerThread.Abort();
                    workerThread = null; // signal that the thread stopped
                }
            }
            catch { }
            finally
            {
                // signal that this task is completed
                OnTaskComplete(new TaskArgs(this));
            }
        }

        /// <summary>
        /// Number of items processed by this task
        /// </summary>
        public override int TotalItemsCount
        {
            // Counts only Item-type parameters; other parameter types are ignored by the loop in
            // Core as well.
            get { return InputParameters.Where(parameter => parameter.ParameterType == TaskParameterType.Item).Count(); }
        }
        #region Worker tasks

        /// <summary>
        /// This method is the core method of the multi step task
        /// It loops in the list of item parameters and invokes the working method on each of them
        /// </summary>
        private void Core()
        {
            bool problemFree = true;
            bool aborted = false;

            try
            {
                IEnumerable<TaskParameter> query = InputParameters.Where(parameter => parameter.ParameterType == TaskParameterType.Item);
                CompletedItemsCount = 0;
                #region Do the real work for step all steps
                bool alwaysContinue = false;
                //Iterate throw all the input parameters and invoke the base class.WorkingMethod
                foreach (TaskParameter parameter in query)
                {
                    try
                    {
                        // Without a working method every item is skipped, nothing is counted, and
                        // the task still completes through the finally block.
                        if (null == this.WorkingMethod) continue;

                        TaskParameterArgs args = new TaskParameterArgs(parameter, null, this);
                        // The counter rises before the item runs, so progress includes the item in
                        // progress and also items that later fail.
                        CompletedItemsCount++;
                        #region Invoke before working method
                        if (null != BeforeWorkingMethod)
                            BeforeWorkingMethod(args);
                        #endregion
                        // Signal the before item processed
                        OnBeforeItemProceed(args);
                        // waits if the task is paused for the signal to continue
                        PauseContinueflags.WaitOne();
                        #region Invoke the real method
                        // Invoke the real working method on this parameter
                        WorkingMethod(args);
                        #endregion
                       // signal the item processed
                        OnItemProcessed(args);
                    }
                    catch (Exception ex)
                    {
                        problemFree = false;

                        // get the info if to continue and continue only if the handler has signaled
                        TaskParameterArgs args = new TaskParameterArgs(parameter, ex, this)
                        {
                            Continue = false,
                            AlwaysContinue = alwaysContinue
                        };
                        // Once a handler has set AlwaysContinue, later errors are no longer
                        // reported and the loop never breaks on them.
                        if (false == args.AlwaysContinue) OnItemProcessError(args);
                        alwaysContinue = args.AlwaysContinue;

                        // Continue starts false on error, so processing stops unless a handler
                        // explicitly opts to go on.
                        if (false == args.Continue && false == args.AlwaysContinue) break;
                    }
                }
                #endregion

            }
            catch (ThreadAbortException)
            {
                aborted = true;
                throw;
            }
            finally
            {
                #region Say we are done
                // Continue tells listeners whether every item succeeded; it is false if any item
                // failed, even when processing went on.
                TaskParameterArgs args = new TaskParameterArgs(null, null, this) { Continue = problemFree };
                // signal that this task is complete
                if (!aborted) OnTaskComplete(args);
                #region Clean up actions
                if (null != CleanUpMethod)
                    CleanUpMethod(args);
                #endregion
                #endregion
            }
        }
        /// <summary>
        /// Pauses the task, the core work waits before the next item
        /// </summary>
        /// <param name="signal"></param>
        public override void Pause(bool signal)
        {
            base.Pause(signal);
            // Reset makes the next WaitOne in Core block; Set in Continue releases it.
            PauseContinueflags.Reset();
        }
        public override void Continue()
        {
            base.Continue();
            PauseContinueflags.Set();
        }
        #endregion

        private Thread workerThread;

    }
}
