/*
 * Throttles explorer refresh requests. Callers record requests per item with AddRefreshRequest,
 * and a background guard thread started by SetGuardRunning(true) scans them every 250 ms under a
 * lock on the shared dictionary, raising RefreshExplorer with the batch that is due. An item is
 * refreshed early once its request count reaches a multiple of three; otherwise it is refreshed
 * when its one-second countdown hits zero, and its entry is then dropped. A single process-wide
 * instance is reached through Get.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Com.EltaNex.Common.Localization;
using ZalreTixWinExplorer.Helper.Cache;
using ZalreTixWinExplorer.Helper.Forms;

namespace ZalreTixWinExplorer
{

	#region Refresh manager

	public class RefreshManager
	{
		private static readonly RefreshManager refreshManager = new RefreshManager();

		private readonly Dictionary<string, RefreshInfo> refreshInfos;
		private Thread guardThread;

		private static readonly TimeSpan GUARD_WAIT_TIME = TimeSpan.FromMilliseconds(250);
		private static readonly int REFRESH_NUMBER_LIMIT = 3;
		private static readonly TimeSpan REFRESH_TIME_LIMIT = TimeSpan.FromSeconds(1);

		public static RefreshManager Get()
		{
			return refreshManager;
		}

		/// <summary>
		/// The guard loop runs while this is 1; setting it to 0 lets the loop exit at the start of
		/// its next pass.
		/// </summary>
		private long continueGuard = 0;
		public RefreshManager()
		{
			refreshInfos = new Dictionary<string, RefreshInfo>();
		}

		public void SetGuardRunning(Boolean run)
		{
			if (run)
			{
				if (continueGuard == 0)
				{
					continueGuard = 1;
					// A guard that was stopped but is still sleeping picks up the new 1 and keeps
					// running, so no second thread is started.
					if (guardThread == null || !guardThread.IsAlive)
					{
						guardThread = new Thread(GuardMethod);
						guardThread.IsBackground = true;
						guardThread.Start();
					}
				}
			}
			else
			{
				continueGuard = 0;
			}
		}

		public event EventHandler<RefreshArgs> RefreshExplorer;

		public void AddRefreshRequest(Guid oid, ItemType itemType)
		{
			lock (refreshInfos)
			{
				// Requests for the same object and type share one entry, keyed by the cache key. A
				// new entry starts its countdown at one second, and later requests only raise the
				// count without restarting the countdown.
				String key = ObjectCacheManager.CreatesKey(oid, itemType);
				RefreshInfo refreshInfo;
				if (refreshInfos.ContainsKey(key))
				{
					refreshInfo = refreshInfos[key];
				}
				else
				{
					refreshInfo = new RefreshInfo();
					refreshInfo.Oid = oid;
					refreshInfo.ItemType = itemType;
					refreshInfos.Add(key, refreshInfo);
					refreshInfo.ElapsedTime = REFRESH_TIME_LIMIT;
				}
				refreshInfo.UpdatesCount++;
			}
		}

		protected void OnRefreshExplorer(IList<RefreshInfo> itemsToRefresh)
		{
			if (itemsToRefresh != null && itemsToRefresh.Count > 0)
				if (RefreshExplorer != null) RefreshExplorer(this, new RefreshArgs(itemsToRefresh));
		}

		private void GuardMethod()
		{
			try
			{
				while (continueGuard == 1)
				{
					lock (refreshInfos)
					{
						IList<RefreshInfo> infosToRefresh = new List<RefreshInfo>();
						IList<string> keysToRemove = new List<string>();

						foreach (KeyValuePair<string, RefreshInfo> pair in refreshInfos)
						{
							RefreshInfo refreshInfo = pair.Value;
							// Entries with no pending count or an overrun countdown are discarded.
							// Example: a single request (count 1) counts down through 750, 500,
							// 250 and 0 ms over four ticks and is refreshed and removed on the
							// fifth, about 1.25 s later. Three requests before the first tick give
							// count 3, an immediate refresh that leaves 0, and removal on the next
							// tick.
							if (refreshInfo.UpdatesCount <= 0 || refreshInfo.ElapsedTime < TimeSpan.Zero)
							{
								keysToRemove.Add(pair.Key);
							}
							else
							{
								if (refreshInfo.ElapsedTime == TimeSpan.Zero)
								{
									infosToRefresh.Add(pair.Value);
									keysToRemove.Add(pair.Key);
									refreshInfo.UpdatesCount -= REFRESH_NUMBER_LIMIT;
								}
								else if (refreshInfo.UpdatesCount % REFRESH_NUMBER_LIMIT == 0)
								{
									infosToRefresh.Add(pair.Value);
									refreshInfo.UpdatesCount -= REFRESH_NUMBER_LIMIT;
								}
								pair.Value.ElapsedTime -= GUARD_WAIT_TIME;
							}

						}
						foreach (String key in keysToRemove)
						{
							refreshInfos.Remove(key);
						}

						keysToRemove.Clear();

						if (infosToRefresh.Count > 0)
						{
							// Handlers run on the guard thread while the lock is held, so
							// AddRefreshRequest calls on other threads wait until the handlers
							// return.
							OnRefreshExplorer(infosToRefresh);
							infosToRefresh.Clear();
						}
					} // end lock
					Thread.Sleep(GUARD_WAIT_TIME);
				} 
			}
			catch (Exception) // Nothing to do
			{
			}
			finally
			{
				MessageBoxHelper.ShowMessage("Guard stopping ...");
			}
		}
		

	}

	/// <summary>
	/// Per-item bookkeeping: the pending request count and the remaining countdown, which the
	/// manager changes only under its lock.
	/// </summary>
	[Serializable]
	public class RefreshInfo
	{
		private TimeSpan elapsedTime;
		private int updatesCount;
		private Guid oid;
		private ItemType itemType;

		public Guid Oid
		{
			get { return oid; }
			set { oid = value; }
		}

		public ItemType ItemType
		{
			get { return itemType; }
			set { itemType = value; }
		}

		public RefreshInfo()
		{
			updatesCount = 0;
			elapsedTime = TimeSpan.Zero;
		}

		public int UpdatesCount
		{
			get { return updatesCount; }
			set { updatesCount = value; }
		}

		public TimeSpan ElapsedTime
		{
			get { return elapsedTime; }
			set { elapsedTime = value; }
		}
	}

	public class RefreshArgs : EventArgs
	{
		private readonly IList<RefreshInfo> itemToRefresh;

		public RefreshArgs(IList<RefreshInfo> itemToRefresh)
		{
			this.itemToRefresh = itemToRefresh;
		}

		public IList<RefreshInfo> ItemToRefresh
		{
			get { return itemToRefresh; }
		}
	}

	#endregion
}
