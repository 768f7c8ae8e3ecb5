/*
 * Runs two background worker threads that drain separate queues: one of items to index and one of
 * items to remove. For each item a worker raises an event so subscribers do the search-engine
 * work, then updates IndexingTable and compacts the index every 30 processed items. The enqueue
 * methods add items without duplicates under the queue's lock and, when the search client is
 * enabled, wake the matching worker through a ManualResetEvent. A worker that finds its queue
 * empty resets its own wake-up event and calls the table and client reload methods. Stop clears
 * the shared started flag and waits for each thread.
 */
#region Using directives
#pragma warning disable
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
#pragma warning restore
#endregion

namespace Com.EltaNex.Common.CalneDex.SearchEngine.v2
{
	/// <summary>
	/// Summary description for IndexingQueue.
	/// </summary>
	internal class IndexingQueue : IDisposable
	{
		#region Constructors
		/// <summary>
		/// Both threads are created unstarted, so no work happens until Start is called.
		/// </summary>
		public IndexingQueue(SEInterfaces.SearchEngine.ISESearchClient searchEngine)
		{
			m_searchClient = searchEngine;
			m_add_queue = new Queue<IndexingItem>(1024);
			m_add_Thread = new System.Threading.Thread(this.AddWorkingThreadMethod);
			// Wake-up events start unsignalled, so a started worker blocks at WaitOne until
			// StartAdd or StartDel sets them.
			m_add_wakeUp = new ManualResetEvent(false);
			m_add_ThreadStopped = new AutoResetEvent(false);

			m_del_queue = new Queue<IndexingItem>(1024);
			m_del_Thread = new System.Threading.Thread(this.DelWorkingThreadMethod);
			m_del_wakeUp = new ManualResetEvent(false);
			m_del_ThreadStopped = new AutoResetEvent(false);
		}
		#endregion

		#region Public members
		/// <remarks>Method is synchronized because of event</remarks>
		[method: MethodImplAttribute(MethodImplOptions.Synchronized)]
		public event EventHandler<ItemToIndexAvailableArgs> ItemToIndexAvailable;

		/// <remarks>Method is synchronized because of event</remarks>
		[method: MethodImplAttribute(MethodImplOptions.Synchronized)]
		public event EventHandler<ItemToIndexAvailableArgs> ItemToRemove;

		private void OnItemToRemove(ItemToIndexAvailableArgs args)
		{
			if (this.ItemToRemove != null)
				this.ItemToRemove(this, args);
		}

		private void OnItemToIndexAvailable(ItemToIndexAvailableArgs args)
		{
			if (this.ItemToIndexAvailable != null)
				this.ItemToIndexAvailable(this, args);
		}

		/// <summary>
		/// Locks the same queue object as the enqueue methods and the worker, so the count matches
		/// a consistent queue state.
		/// </summary>
		public int InsertCount
		{
			get
			{
				lock (m_add_queue)
					return m_add_queue.Count;
			}
		}

		public int DeleteCount
		{
			get
			{
				lock (m_del_queue)
					return m_del_queue.Count;
			}
		}
		#endregion

		#region Private members
		/// <summary>
		/// Holds 1 while the workers should run and 0 otherwise. Start and Stop switch it through
		/// Interlocked, and each worker loop reads it.
		/// </summary>
		private int m_workingThreadStarted = 0;
		private State indexingQueueState = State.Stopped;
		private State removingQueueState = State.Stopped;
		/// <summary>
		/// Counts processed items, cancelled ones included, so that every COMPACT_LIMIT-th item
		/// triggers CompactIndex.
		/// </summary>
		private int m_added = 0;
		private int m_deleted = 0;
		/// <summary>
		/// Each loop iteration sleeps this long, which limits each worker to roughly ten items per
		/// second.
		/// </summary>
		private static readonly int WAIT_TIME = 100; // milliseconds
		private static readonly int COMPACT_LIMIT = 30;
		#endregion

		#region Private methods

		public void Start()
		{
			// Only the call that moves the flag from 0 to 1 launches threads; later calls just
			// wake the workers.
			if (Interlocked.CompareExchange(ref m_workingThreadStarted, 1, 0) == 0)
			{
				// A Thread object cannot be started twice, so a thread left used by an earlier
				// Stop is replaced with a fresh one.
				if ((m_add_Thread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
					m_add_Thread = new System.Threading.Thread(this.AddWorkingThreadMethod);
				if ((m_del_Thread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
					m_del_Thread = new System.Threading.Thread(this.DelWorkingThreadMethod);
				m_add_Thread.Start();
				m_del_Thread.Start();
			}
			// These calls run even when the threads are already started, so Start also resumes
			// paused workers.
			StartAdd();
			StartDel();
		}

		/// <summary>
		/// Resets both wake-up events. Each worker finishes its current iteration and then blocks
		/// at WaitOne.
		/// </summary>
		public void Pause()
		{
			PauseAdd();
			PauseDel();
		}

		private void StartAdd()
		{
			m_add_wakeUp.Set();
			IndexingQueueState = State.Running;
		}

		private void PauseAdd()
		{
			m_add_wakeUp.Reset();
			IndexingQueueState = State.Paused;
		}

		private void StartDel()
		{
			m_del_wakeUp.Set();
			RemovingQueueState = State.Running;
		}

		private void PauseDel()
		{
			m_del_wakeUp.Reset();
			RemovingQueueState = State.Paused;
		}

		private State RemovingQueueState
		{
			get
			{
				return removingQueueState;
			}
			set
			{
				removingQueueState = value;
			}
		}

		private State IndexingQueueState
		{
			get
			{
				return indexingQueueState;
			}
			set
			{
				indexingQueueState = value;
			}
		}
		private enum State
		{
			Stopped = 0,
			Paused = 1,
			Running = 2,
		}

		public void Stop()
		{
			// A worker blocked on a reset wake-up event does not see the cleared flag until the
			// event is set again, so its wait below can time out.
			Interlocked.Exchange(ref m_workingThreadStarted, 0);
			// Force the stop anyway
			EventWaitHandle[] events = { m_add_ThreadStopped, m_del_ThreadStopped };
			Thread[] threads = { m_add_Thread, m_del_Thread };
			for (int i = 0; i < events.Length; i++)
			{
				// Each stopped event is set in its worker's finally block. Waiting up to 1000 ms
				// per thread means Stop can take about two seconds.
				if (events[i].WaitOne(1000))
					Trace.WriteLine("!> SE Working thread normal stop");
				else
				{
					try
					{
						// Abort is used only when the worker did not signal in time, and any
						// exception from the call is traced.
						threads[i].Abort();
					}
					catch (ThreadAbortException)
					{
						Trace.WriteLine("!> SE Working thread force stop");
					}
					catch (Exception e)
					{
						Trace.WriteLine(string.Format("?> error while aboding SE Working Thread : {0}", e));
					}
				}
			}
		}
		#endregion

		#region Private member data
		Thread m_add_Thread;
		Thread m_del_Thread;
		readonly ManualResetEvent m_add_wakeUp;
		readonly ManualResetEvent m_del_wakeUp;
		readonly AutoResetEvent m_add_ThreadStopped;
		readonly AutoResetEvent m_del_ThreadStopped;
		readonly Queue<IndexingItem> m_add_queue;
		readonly Queue<IndexingItem> m_del_queue;
		readonly SEInterfaces.SearchEngine.ISESearchClient m_searchClient;
		#endregion

		private void DelWorkingThreadMethod()
		{
			try
			{
				while (m_workingThreadStarted == 1)
				{
					// The event is manual-reset, so it stays signalled and the loop keeps cycling
					// while items remain.
					m_del_wakeUp.WaitOne();
					// time between each item processed
					Thread.Sleep(WAIT_TIME);
					// Rechecks the flag after the sleep, so a Stop issued during the sleep exits
					// without dequeuing.
					if (m_workingThreadStarted == 0)
						break;

					IndexingItem item = null;

					lock (m_del_queue)
					{
						// Pausing inside the lock matters because EnqueueDel calls StartDel under
						// the same lock, so an item enqueued concurrently cannot be lost between
						// the count check and the reset. The continue then blocks at WaitOne until
						// StartDel runs again.
						if (m_del_queue.Count == 0)
						{
							Trace.WriteLine("!>SE(-) Will pause. 0 item available");
							PauseDel();
							IndexingTable.TransfertNonIndexed();
							((SearchEngineImp)m_searchClient).LoadNonDeletedItems();
							continue;
						}
						else
							item = m_del_queue.Dequeue();
					}

					// Each item's errors are caught so that one failing item does not end the
					// thread; on this path failures are only traced.
					try
					{
						if (item != null)
						{
							OnItemToRemove(new ItemToIndexAvailableArgs(item));
							Trace.WriteLine(string.Format("?>SE(-) {0} deleted", item));

							IndexingTable.Delete(item.Id, item.ObjectType);
							Interlocked.Increment(ref m_deleted);
							// For example, when m_deleted reaches 30, 60 or 90, the index is
							// compacted.
							if (m_deleted % COMPACT_LIMIT == 0)
							{
								Trace.WriteLine("?>SE (-) Compact index");
								m_searchClient.CompactIndex();
							}
						}
					}
					catch (Exception e)
					{
						if(item != null)
							Trace.WriteLine(
								string.Format("?>SE (-) cannot index {0}. error={1}",
								item,
								e));
					}
				}
			}
			finally
			{
				// Setting the event in finally lets Stop's wait succeed whenever the loop exits.
				m_del_ThreadStopped.Set();
			}
		}

		private void AddWorkingThreadMethod()
		{
			try
			{
				while (m_workingThreadStarted == 1)
				{
					m_add_wakeUp.WaitOne();
					// time between each item processed
					Thread.Sleep(WAIT_TIME);
					if (m_workingThreadStarted == 0)
						break;

					IndexingItem item = null;

					lock (m_add_queue)
					{
						// Uses the same pause-under-lock pattern as the delete worker, paired with
						// StartAdd in EnqueueAdd.
						if (m_add_queue.Count == 0)
						{
							Trace.WriteLine("!> SE(+) Will pause. 0 item available");
							PauseAdd();
							IndexingTable.TransfertNonIndexed();
							((SearchEngineImp)m_searchClient).LoadNonIndexedItems();
							continue;
						}
						else
							item = (IndexingItem)m_add_queue.Dequeue();
					}

					try
					{
						if (item != null)
						{
							// Subscribers may set Cancel and Message on args to report that
							// indexing failed.
							ItemToIndexAvailableArgs args = new ItemToIndexAvailableArgs(item);
							OnItemToIndexAvailable(args);

							// The pending row is removed first. A cancelled item is then
							// re-inserted as AddFailed carrying the subscriber's message.
							IndexingTable.Delete(item.Id, item.ObjectType);
							if (args.Cancel)
								IndexingTable.Insert(item.Id, item.ObjectType,IndexingAction.AddFailed, args.Message);
							else
								Trace.WriteLine(string.Format("?> SE(+) {0} indexed", item));

							Interlocked.Increment(ref m_added);
							if (m_added % COMPACT_LIMIT == 0)
							{
								Trace.WriteLine("?> SE(+)  Compact index");
								m_searchClient.CompactIndex();
							}
						}
					}
					catch (Exception e)
					{
						if (item != null)
						{
							Trace.WriteLine(
								string.Format("?> SE(+)  cannot index {0}. error={1}",
								item,
								e));

							// Records the failure with the exception text. Delete may already have
							// removed the pending row before the throw.
							IndexingTable.Insert(item.Id, item.ObjectType, IndexingAction.AddFailed, e.Message);
						}
					}
				}
			}
			finally
			{
				m_add_ThreadStopped.Set();
			}
		}

		#region IIndexingQueue Membres

		/// <summary>
		/// Accepts Document, Release and Group items with any action other than Indexing.
		/// </summary>
		public void EnqueueDel(Guid id, SEObjectTypes objectType, IndexingAction action)
		{
			if (id == Guid.Empty)
				throw new ArgumentException("Empty guid not allowed", "id");
			switch (objectType)
			{
				case SEObjectTypes.Document:
				case SEObjectTypes.Release:
				case SEObjectTypes.Group:
					break;
				default:
					throw new ArgumentException("Not supported type", "objectType");
			}
			if (action == IndexingAction.Indexing) throw new ArgumentException("Not supported type", "objectType");
			lock (m_del_queue)
			{
				IndexingItem item = new IndexingItem(id, objectType, action);
				// Queue.Contains does a linear scan and relies on IndexingItem's equality to skip
				// an item already queued.
				if (!m_del_queue.Contains(item))
				{
					m_del_queue.Enqueue(item);
					// When the client is disabled, the item stays queued without waking the
					// worker.
					if (m_searchClient.Enabled)
					{
						StartDel();
					}
				}
			}
		}

		/// <summary>
		/// Only Document and Release items are accepted for indexing.
		/// </summary>
		public void EnqueueAdd(Guid id, SEObjectTypes objectType)
		{
			if (id == Guid.Empty)
				throw new ArgumentException("Empty guid not allowed", "id");
			if (objectType != SEObjectTypes.Document && objectType !=SEObjectTypes.Release) throw new ArgumentException("Not supported type", "objectType");

			lock (m_add_queue)
			{
				IndexingItem item = new IndexingItem(id, objectType, IndexingAction.Indexing);
				if (!m_add_queue.Contains(item))
				{
					m_add_queue.Enqueue(item);
					if (m_searchClient.Enabled)
					{
						StartAdd();
					}
				}
			}
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Stop();
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Carries one item to subscribers. Cancel and Message are read back only by the add
		/// worker; the delete worker ignores them.
		/// </summary>
		internal class ItemToIndexAvailableArgs : EventArgs
		{
			string message;
			public string Message
			{
				get { return message; }
				set { message = value; }
			}

			public bool Cancel
			{
				get { return cancel; }
				set { cancel = value; }
			}
			bool cancel = false;

			readonly IndexingItem indexingItem;
			public ItemToIndexAvailableArgs(IndexingItem indexingItem)
			{
				this.indexingItem = indexingItem;
			}
			public IndexingItem IndexingItem
			{
				get
				{
					return indexingItem;
				}
			}
		}
	}
}
