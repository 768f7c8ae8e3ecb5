using System;
using System.Threading;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// Represents background task that cannot be paused and it cannot signal for monitoring items
    /// </summary>
    public class SimpleTask:BaseTask 
    {
        /// <summary>
        /// inner worker thread
        /// </summary>
        private Thread workerThread;
        /// <summary>
        /// 1 once TaskComplete has been raised for the current run
        /// </summary>
        private int completeRaised;
        /// <summary>
        /// Initialize a new instance of the SimpleTask class
        /// </summary>
        public SimpleTask():base(false)
        {
        }
        /// <summary>
        /// Gets an empty task
        /// </summary>
        public static SimpleTask Empty
        {
            get
            {
                // Each access builds a new instance, so separate Empty results never share state.
                return new SimpleTask() 
                {
                    OpeningText = string.Empty, CanCancel = false, Name = "Empty task"
                };
            }
        }
        #region BaseTask Members
        /// <summary>
        /// Start work
        /// </summary>
        public override void Start()
        {
            Interlocked.Exchange(ref completeRaised, 0);
            //evt raise
            base.Start();
            //custom
            workerThread = new Thread(InternalWork) { IsBackground = true };
            workerThread.Start();
        }
        /// <summary>
        /// Stop work, end subsequent thread
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            try
            {
                if (null != workerThread)
                {
                    workerThread.Abort();
                    workerThread = null; // signal that the thread stopped
                }
            }
            catch { }
            finally
            {
                // signal that this task is completed
                if (Interlocked.Exchange(ref completeRaised, 1) == 0)
                    OnTaskComplete(new TaskArgs(this));
            }
        }

        #endregion

        #region Worker tasks
        /// <summary>
        /// Sub task
        /// </summary>
        private void InternalWork()
        {
            try
            {
                //execute working method
                if (null != WorkingMethod)
                {
                    //empty task parameter
                    TaskParameterArgs args = new TaskParameterArgs(null, null, this);
                    #region Invoke before working method
                    if (null != BeforeWorkingMethod)
                    {
                        BeforeWorkingMethod(args);//invoke
                        // BeforeItemProceed is raised only when a BeforeWorkingMethod is set,
                        // unlike MultiStepTask, which always raises it.
                        OnBeforeItemProceed(args);//evt - fire BeforeItemProceed
                    }
                    #endregion

                    WorkingMethod(args);//invoke
                }
            }
            catch (Exception e)
            {
                // Errors are reported but not rethrown, so TaskComplete always follows, and the
                // cleanup method runs after it.
                OnItemProcessError(new TaskParameterArgs(null, e, this));//evt - ItemProcessError
            }
            finally
            {
                //evt - TaskComplete
                if (Interlocked.Exchange(ref completeRaised, 1) == 0)
                    OnTaskComplete(new TaskArgs(this));

                //invoke the clean up method
                if (null != CleanUpMethod)
                    CleanUpMethod(new TaskParameterArgs(null, null, this));
            }
        }

        #endregion
    }
}
