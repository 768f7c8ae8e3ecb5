/*
 * Keeps values under keys, each wrapped in a CacheLease that carries a time to live. A
 * System.Timers.Timer started in the constructor calls CollectGarbage every garbageInterval. Each
 * sweep passes the interval to Decrement on every lease and raises LeaseChanged, then removes
 * leases whose TimeToLive is at or below zero and raises LeaseExpired for them. Reads through the
 * indexer or GetLease call Increment with the same interval. Public members and the sweep share
 * the dictionaries under lock(this), and Dispose clears the entries and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace ZalreTixWinExplorer.Helper.Cache
{
    /// <summary>
    /// 主要存放已经连接的群组中的文件与文件夹。
    /// 
    /// </summary>
    /// <typeparam name="TKey">存放对象所使用的主键类型</typeparam>
    /// <typeparam name="TValue">存放的对象类型</typeparam>
    public class ObjectCache<TKey, TValue> : IDisposable
    {
        #region 事件处理..
        /// <summary>
        /// 当某一个租约过期时引发该事件。
        /// </summary>
        public event EventHandler<LeaseEventArgs<TValue>> LeaseExpired;

        /// <summary>
        /// 当租约发生改变时引发该事件。
        /// </summary>
        public event EventHandler<LeaseEventArgs<TValue>> LeaseChanged;

        protected void OnLeaseExpired(CacheLease<TValue> lease)
        {
            // Copying the handler test first means no LeaseEventArgs is allocated when nobody
            // subscribes; handlers run on the sweep's thread while the cache lock is held.
            if (LeaseExpired != null) LeaseExpired(this, new LeaseEventArgs<TValue>(lease));
        }

        protected void OnLeaseChanged(CacheLease<TValue> lease)
        {
            if (LeaseChanged != null) LeaseChanged(this, new LeaseEventArgs<TValue>(lease));
        }
        #endregion

        /// <summary>
        /// Only the two-argument constructor changes this, and the timer interval is taken from it
        /// once, at construction.
        /// </summary>
        private System.TimeSpan garbageInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        /// 
        /// 租约的垃圾回收间隔。系统每garbageInterval 时间段对如下租约进行一次扫描，并回收无效的租约。
        /// 默认值为5秒钟。
        /// </summary>
        public System.TimeSpan GarbageInterval
        {
            get { return garbageInterval; }
        }

        /// <summary>
        /// 默认租约时间；
        /// </summary>
        private const Int32 DEFAUTL_TTL = 4;

        /// <summary>
        /// Zero means unset; the TTL getter substitutes DEFAUTL_TTL for it.
        /// </summary>
        private Int32 ttl = 0;
        /// <summary>
        /// 租约的有效周期。
        /// </summary>
        public Int32 TTL
        {
            get
            {
                // A ttl of 0 passed to the constructor also becomes 4 here. A negative value
                // passes through, which makes the default duration in Add negative, so Add(key,
                // value) and the indexer setter store nothing.
                if (ttl == 0)
                    ttl = DEFAUTL_TTL;
                return ttl;
            }
        }

        private readonly System.Timers.Timer aTime = null;

        /// <summary>
        /// 输出所有租约数据。
        /// </summary>
        public CacheLease<TValue>[] Values
        {
            get
            {
                // Returns a new array, so its length no longer follows the cache. The leases in it
                // are the same objects, so sweeps still change their TimeToLive.
                lock (actives)
                {
                    CacheLease<TValue>[] values = new CacheLease<TValue>[actives.Values.Count];
                    actives.Values.CopyTo(values, 0);
                    return values;
                }
            }
        }

        /// <summary>
        /// 输出所有Key
        /// </summary>
        public TKey[] keys
        {
            get
            {
                lock (actives)
                {
                    // Snapshot of the keys taken under the same lock as Values, for iteration
                    // outside the lock.
                    TKey[] keys = new TKey[actives.Keys.Count];
                    actives.Keys.CopyTo(keys, 0);
                    return keys;
                }
            }
        }

        /// <summary>
        /// 所有已经激活的租约。租约激活后，租约归期将随着时间而逐渐缩短，
        /// 当0 < 租约 < garbageInterval时,则租约过期。
        /// </summary>
        private readonly Dictionary<TKey, CacheLease<TValue>> actives;

        /// <summary>
        /// 需要删除的租约。
        /// </summary>
        private readonly Dictionary<TKey, CacheLease<TValue>> toDeletes;

        #region constructors..
        public ObjectCache()
        {
            actives = new Dictionary<TKey, CacheLease<TValue>>();
            toDeletes = new Dictionary<TKey, CacheLease<TValue>>();
            // The timer starts at once, so the first sweep comes one interval (5 s by default)
            // after construction.
            aTime = new System.Timers.Timer(garbageInterval.TotalMilliseconds);
            aTime.Elapsed += CollectGarbage;
            aTime.Start();
        }

        public ObjectCache(Int32 ttl, System.TimeSpan garbageInterval)
        {
            actives = new Dictionary<TKey, CacheLease<TValue>>();
            toDeletes = new Dictionary<TKey, CacheLease<TValue>>();
            this.garbageInterval = garbageInterval;
            this.ttl = ttl;
            // System.Timers.Timer throws ArgumentException for an interval of zero or less, so a
            // garbageInterval of zero or less fails here.
            aTime = new System.Timers.Timer(this.garbageInterval.TotalMilliseconds);
            aTime.Elapsed += CollectGarbage;
            aTime.Start();
        }
        #endregion

        /// <summary>
        /// 缓存的垃圾回收器；
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollectGarbage(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so this lock keeps a sweep from interleaving
            // with Add, Remove or the indexer.
            lock (this)
            {
                try
                {
                    // 更新租约。
                    foreach (KeyValuePair<TKey, CacheLease<TValue>> element in actives)
                    {
                        KeyValuePair<TKey, CacheLease<TValue>> pair = element;
                        // With the defaults, a lease added by Add(key, value) starts at 5 s × 4 =
                        // 20 s, and each sweep passes 5 s to Decrement.
                        pair.Value.Decrement(garbageInterval);
                        OnLeaseChanged(pair.Value);
                        // Expired leases are only collected here, because removing from actives
                        // while enumerating it would throw InvalidOperationException.
                        if (pair.Value.TimeToLive <= TimeSpan.Zero) toDeletes.Add(pair.Key, pair.Value);
                    }

                    // 删除过期的租约。
                    foreach (KeyValuePair<TKey, CacheLease<TValue>> element in toDeletes)
                    {
                        KeyValuePair<TKey, CacheLease<TValue>> pair = element;
                        // The key is removed before LeaseExpired fires, so a handler that looks it
                        // up no longer finds it.
                        actives.Remove(pair.Key);
                        OnLeaseExpired(pair.Value);
                    }
                    // Emptied so that the next sweep collects only its own expired leases.
                    toDeletes.Clear();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 清理缓存。</summary>
        public void Clear()
        {
            lock (this)
            {
                // Drops every entry without raising LeaseExpired for any of them.
                actives.Clear();
                toDeletes.Clear();
            }
        }

        /// <summary>
        ///  是否包含指定的key对象。</summary>	
        public Boolean ContainsKey(TKey key)
        {
            lock (this)
            {
                return actives.ContainsKey(key);
            }
        }

        /// <summary>
        /// 添加一个对象。</summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public Boolean Add(TKey key, TValue value)
        {
            lock (this)
            {
                // Default lease length is garbageInterval × TTL; with 5 s and 4 that gives 20 s.
                // The inner Add takes the same lock again, which Monitor allows on the same
                // thread.
                return Add(key, value, System.TimeSpan.FromSeconds(garbageInterval.TotalSeconds * TTL));
            }
        }

        /// <summary>
        /// 干掉一个key
        /// </summary>
        /// <param name="key"></param>
        /// <returns>如果成功返回为true</returns>
        public Boolean Remove(TKey key)
        {
            lock (this)
            {
                // No LeaseExpired is raised, and false comes back when the key is absent.
                return actives.Remove(key);
            }
        }

        /// <summary>
        /// 添加一个populated值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="duration">租约时间。如果大于 0  则租约有效，
        /// 否则Add将无效。如果该数值小于等于garbageInterval,则在下个垃圾
        /// 回收周期内，租约过期。
        /// </param>
        /// <returns>如果添加成功返回 true，否则为 false.</returns>
        public Boolean Add(TKey key, TValue value, TimeSpan duration)
        {
            lock (this)
            {
                Boolean result = false;
                // A duration of zero or less, or a key already present, returns false and leaves
                // the existing lease untouched; the indexer setter is the way to replace an entry.
                if (duration > TimeSpan.Zero && !actives.ContainsKey(key))
                {
                    result = true;
                    CacheLease<TValue> populated = new CacheLease<TValue>(duration, value);
                    actives.Add(key, populated);
                }

                return result;
            }
        }

        /// <summary>
        /// 通过Key获取value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TValue this[TKey key]
        {
            get
            {
                lock (this)
                {
                    // A missing key yields default(TValue), so a stored default value and an
                    // absent key look the same; ContainsKey or GetLease tells them apart.
                    TValue result = default(TValue);
                    if (actives.ContainsKey(key))
                    {
                        // Every successful read calls Increment with garbageInterval on the lease,
                        // so frequently read entries keep living.
                        result = actives[key].CacheObject;
                        // 自动激活。
                        actives[key].Increment(garbageInterval);
                    }
                    return result;
                }
            }
            set
            {
                lock (this)
                {
                    // Replacing removes the old lease without LeaseExpired and creates a new one
                    // with the default duration rather than keeping the old remaining time.
                    if (actives.ContainsKey(key))
                    {
                        actives.Remove(key);
                    }

                    Add(key, value);
                }
            }
        }

        public CacheLease<TValue> GetLease(TKey key)
        {
            lock (this)
            {
                // Returns the live lease object rather than a copy, or null when the key is
                // absent, and calls Increment just as the indexer getter does.
                CacheLease<TValue> result = null;
                if (actives.ContainsKey(key))
                {
                    result = actives[key];
                    // 自动激活。
                    actives[key].Increment(garbageInterval);
                }
                return result;
            }
        }

        public void Dispose()
        {
            // Entries are dropped without LeaseExpired events before the timer is disposed.
            Clear();
            // aTime is created in the constructors and stops the sweeps when disposed.
            if (aTime != null) aTime.Dispose();
        }
    }
}
