/*
 * Runs a job in two background stages. On Start, a collector thread passes the constructor's
 * copied arguments to the PMDataCollector delegate and raises DataCollected with the list it
 * returns. If that list has items, a second thread hands them to PMBackGroundItemHandlerCallBack
 * in batches of FetchSize. A HandleItemComplete handler can end the run by setting Cancel, which
 * also clears the "NEXT_BGW" entry in Context. Pause and Continue toggle an event that the worker
 * waits on before each batch, and Start and Stop each act once only, registering and unregistering
 * the worker with PMBackGroundWorkerFlag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using ZalreTix.Remote;

namespace ZalreTix.Client.PM.BackGround
{
    public class PMBackGroundWorker
    {
        /// <summary>
        /// Raised on the collector thread, even when the collector returned null or an empty list.
        /// </summary>
        public event EventHandler<PMDataCollectedEventArgs> DataCollected;
        public event EventHandler<PMBackGroundItemHandleArgs> HandleItemComplete;
        public event EventHandler BeforeHandleItems;
        public event EventHandler AfterHandleItems;
        public event EventHandler<PMBackGroundPrepareErrorArgs> PrepareError;
        public event EventHandler Abort;

        private int fetchSize = 1;
        private IPMBackGroundPlayer player;
        private IList items;
        private readonly Guid id;
        private int itemsProceeded = 0;
        private string title = string.Empty;
        private string collectTitle = Com.EltaNex.Common.Localization.LocalizedString.Get("Button.Wait")  ;
        /// <summary>
        /// Starts signalled, so the worker runs until Pause resets it; because it is waited on only
        /// before each batch, a pause takes effect between batches, never within one.
        /// </summary>
        private readonly ManualResetEvent m_continue_flags = new ManualResetEvent(true);
        private readonly PMBackGroundContext context = new PMBackGroundContext();
        private PMBackGroundItemHandler pmBackGroundItemHandlerCallBack;
        /// <summary>
        /// Set to 1 once by Interlocked.CompareExchange and never reset, so a second Start throws,
        /// even after Stop.
        /// </summary>
        private int m_started = 0;
        private int m_stopped = 0;

        protected void OnAbort()
        {
            if (Abort != null)
                Abort(this, EventArgs.Empty);
        }
        protected void OnPrepareError(Exception ex)
        {
            if (PrepareError != null)
                PrepareError(this, new PMBackGroundPrepareErrorArgs(ex));
        }
        protected void OnDataCollected(IList data)
        {
            if (DataCollected != null)
                DataCollected(this, new PMDataCollectedEventArgs(data));
        }
        /// <summary>
        /// The batch ArrayList is passed as the item, and the Cancel value that handlers leave in
        /// the args decides whether the worker loop stops.
        /// </summary>
        protected bool OnSuccessHandle(object item)
        {
            PMBackGroundItemHandleArgs args = new PMBackGroundItemHandleArgs(item);
            if (HandleItemComplete != null)
                HandleItemComplete(this, args);
            return args.Cancel;
        }
        protected bool OnErrorHandle(object item, Exception ex)
        {
            PMBackGroundItemHandleArgs args = new PMBackGroundItemHandleArgs(item, ex);
            if (HandleItemComplete!=null)
                HandleItemComplete(this, args);
            return args.Cancel;
        }
        protected void OnBeforeHandleEvent()
        {
            if (BeforeHandleItems != null)
                BeforeHandleItems(this, EventArgs.Empty);
        }
        protected void OnAfterHandleEvent()
        {
            if (AfterHandleItems != null)
                AfterHandleItems(this, EventArgs.Empty);
        }

        public PMBackGroundItemHandler PMBackGroundItemHandlerCallBack
        {
            get { return pmBackGroundItemHandlerCallBack; }
            set { pmBackGroundItemHandlerCallBack = value; }
        }

        private void Register()
        {
            PMBackGroundWorkerFlag.OnRegister(this);
        }
        private void UnRegister()
        {
            PMBackGroundWorkerFlag.OnUnRegister(this);
        }

        /// <summary>
        /// 每次处理几个对象
        /// </summary>
        public int FetchSize
        {
            get { return fetchSize; }
            // The outer loop in WorkingThreadMethod advances its position by this amount on each
            // pass.
            internal set { fetchSize = value; }
        }
        public IPMBackGroundPlayer Player
        {
            get { return player; }
            internal set { player = value; }
        }
        public Guid ID
        {
            get { return id; }
        }
        public int ItemsProceeded
        {
            get { return itemsProceeded; }
        }
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public string CollectTitle
        {
            get { return collectTitle; }
            set { collectTitle = value; }
        }
        public IList Items
        {
            get { return items; }
        }
        public PMBackGroundContext Context
        {
            get { return context; }
        }

        private readonly PMDataCollector collector;
        private readonly object[] collectorArgs;

        public PMBackGroundWorker(PMDataCollector collector,params object [] args)
        {
            this.collector = collector;
            // Copying the arguments means later changes to an array the caller passed directly do
            // not reach the collector call.
            this.collectorArgs = new object[args.Length];
            Array.Copy(args, collectorArgs, args.Length);
            id = Guid.NewGuid();
        }

        private Thread currentThread;
        public void Start()
        {
            // CompareExchange returns the old value, so only the first caller sees 0 and starts
            // the thread; every later call throws.
            if (Interlocked.CompareExchange(ref m_started, 1, 0) == 0)
            {
                Register();

                ZalreTixPair<PMDataCollector, object[]> state;
                // The same lock guards the later swap of currentThread to the worker thread, so
                // Stop aborts whichever stage is running.
                lock (this)
                {
                    state = new ZalreTixPair<PMDataCollector, object[]>(collector, collectorArgs);
                    currentThread = new Thread(new ParameterizedThreadStart(CollectorThreadMethod));
                    currentThread.Name = "DataCollector";
                    currentThread.IsBackground = true;
                    currentThread.Start(state);
                }
            }
            else
                throw new Exception("Already started");
        }

        public void Stop()
        {
            // Stop acts once; any exception from Abort is swallowed so that UnRegister still runs.
            if (Interlocked.CompareExchange(ref m_stopped, 1, 0) == 0)
            {
                lock (this)
                {
                    try
                    {
                        if (currentThread != null)
                        {
                            currentThread.Abort();
                            currentThread = null;
                        }
                    }
                    catch { }
                }
                UnRegister();
            }
        }

        public void Pause()
        {
            m_continue_flags.Reset();
         }

        /// <summary>
        /// continue the background thread
        /// </summary>
        public void Continue()
        {
            m_continue_flags.Set();
        }

        /// <summary>
        /// The state argument is ignored; batches are read from the items field that the collector
        /// thread set before starting this thread.
        /// </summary>
        private void WorkingThreadMethod(object state)
        {
            if (items == null)
                return;
            OnBeforeHandleEvent();
            try
            {
                // With 5 items and FetchSize 2, the batches are [0,1], [2,3] and [4]. The loop
                // also ends early once the counts returned by the callback reach items.Count.
                for (int mark = 0; mark < items.Count && itemsProceeded < items.Count; mark += FetchSize)
                {
                    ArrayList itemsProcessingByPlayer = new ArrayList();
                    int fetchcount;
                    try
                    {
                        for (fetchcount = 0; fetchcount < FetchSize && fetchcount + mark < Items.Count; fetchcount++)
                            itemsProcessingByPlayer.Add(Items[fetchcount + mark]);
                        m_continue_flags.WaitOne();
                        // With no callback, batches are built but skipped, and HandleItemComplete
                        // is not raised.
                        if (PMBackGroundItemHandlerCallBack != null)
                        {
                            int itemsProceed = PMBackGroundItemHandlerCallBack(this, itemsProcessingByPlayer);
                            // The callback's return value, not the batch size, is added to the
                            // running count.
                            itemsProceeded += itemsProceed;
                            if (OnSuccessHandle(itemsProcessingByPlayer))
                            {
                                Context["NEXT_BGW"] = null; //get out of the parents delegate;
                                return;
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        // A failed batch is reported with its exception; unless a handler cancels,
                        // the loop moves on to the next batch.
                        if (OnErrorHandle(itemsProcessingByPlayer, ex))
                        {
                            Context["NEXT_BGW"] = null;//get out of the parents delegate;
                            return;
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit after BeforeHandleItems, including cancel and abort.
                OnAfterHandleEvent();
            }
        }

        private void CollectorThreadMethod(object state)
        {
            ZalreTixPair<PMDataCollector, object[]> pair = state as ZalreTixPair<PMDataCollector, object[]>;
            if (pair == null)
                return;
            try
            {
                // With no collector, no event is raised and no worker starts.
                if (collector != null)
                {
                    // Items is assigned before the worker thread starts, and currentThread is
                    // replaced under the lock so that Stop then aborts the worker.
                    items = collector(this, collectorArgs);
                    OnDataCollected(items);
                    if (items != null && items.Count > 0)
                    {
                        lock (this)
                        {
                            currentThread = new Thread(new ParameterizedThreadStart(WorkingThreadMethod));
                            currentThread.Name = "WorkingThread";
                            currentThread.IsBackground = true;
                            currentThread.Start(items);
                        }
                    }
                    else
                    {
                        // With nothing to process, AfterHandleItems is raised without a matching
                        // BeforeHandleItems.
                        Context["NEXT_BGW"] = null;//get out of the parents delegate;
                        OnAfterHandleEvent();
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Exceptions from the collector or from DataCollected handlers end up here, and no
                // AfterHandleItems follows.
                OnPrepareError(ex);
            }
        }
    }
}
