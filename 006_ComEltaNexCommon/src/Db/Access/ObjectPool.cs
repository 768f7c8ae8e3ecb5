using System;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

namespace Com.EltaNex.Common.Db.Access
{

    /// <summary>
    /// Abstract class which provides an abstraction of Object Pool design pattern.
    /// This class will be overriden by actual object pool, responsible for creation of connections/DbCommands/DataReaders etc
    /// </summary>
    /// <typeparam name="T">Resource Type</typeparam>
    public abstract class ObjectPool<T> : IDisposable
    {

        protected object _syncLock = new object();


        private long lastCheckout = 0;
        private static System.Timers.Timer aTime = null;
        internal static long GARBAGE_INTERVAL = 90 * 1000;
        internal static long OBJECT_TTL = 60L * 1000L * 1000L * 10L;
        private static int minSize = 15;
        private static int maxSize = 100;


        private static  Dictionary<T, long> locked = new System.Collections.Generic.Dictionary<T, long>(), unlocked =
            new System.Collections.Generic.Dictionary<T, long>();


        internal ObjectPool()
        {

            lastCheckout = System.DateTime.Now.Ticks;

            aTime = new System.Timers.Timer();
            aTime.Enabled = true;
            aTime.Interval = (double)GARBAGE_INTERVAL;
            aTime.Elapsed += new ElapsedEventHandler(CollectGarbage);
        }

        /// <summary>
        /// Total Size of the pool
        /// </summary>
        public Int64 PoolSize
        {
            get { return locked.Count + unlocked.Count; }
        }

        /// <summary>
        /// Used Objects Count
        /// </summary>
        public Int32 UsedObjectsCount
        {
            get { return locked.Count; }

        }
        /// <summary>
        /// Unused Objects Count
        /// </summary>
        public Int32 UnusedObjectsCount
        {
            get { return unlocked.Count; }
        }



        /// <summary>
        /// Abstract method to create an object in pool
        /// </summary>
        /// <returns>New Object Resource</returns>
        protected abstract T Create();

        /// <summary>
        /// Abstract method to validate that the object resource in pool is valid
        /// </summary>
        /// <param name="o">Object Resource</param>
        /// <returns>Boolean value indicating the validity of the Object Resource</returns>
        protected abstract bool Validate(T o);

        /// <summary>
        /// Abstract method for cleaning up the object resource 
        /// </summary>
        /// <param name="o">Object Resource to be cleaned up</param>
        protected abstract void Expire(T o);


        /// <summary>
        /// Method that will fetch requested object from the pool
        /// </summary>
        /// <returns>T</returns>
        internal T GetObjectFromPool()
        {
            T t;


            lock (_syncLock)
            {
                long now = System.DateTime.Now.Ticks;
                lastCheckout = now;

                try
                {
                    System.Collections.Generic.IEnumerator<T> enumerator = unlocked.Keys.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        t = (T)enumerator.Current;
                        if (Validate(t))
                        {
                            if (unlocked.Remove(t))
                            {
                                locked.Add(t, now);
                            }
                            return (t);
                        }
                        else
                        {
                            if (unlocked.Remove(t))
                                Expire(t);
                            t = default(T);
                        }
                    }
                }
                catch (Exception)
                {
                    // Continue ...
                }

                t = Create();
                locked.Add(t, now);

            }

            return (t);
        }


        /// <summary>
        /// Method that will return the object back to the pool
        /// </summary>
        /// <param name="o">o</param>
        internal void ReturnObjectToPool(T o)
        {
            if (o != null)
            {
                lock (_syncLock)
                {
                    if (locked.Remove(o))
                    {

                        unlocked.Add(o, System.DateTime.Now.Ticks);

                    }
                }
            }
        }


        /// <summary>
        /// Method that will remove the expired/dead objects from the pool
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="ea">ElapsedEventArgs</param>
        private void CollectGarbage(object sender, ElapsedEventArgs ea)
        {
            T t;

            lock (_syncLock)
            {
                long now = System.DateTime.Now.Ticks;


                // Remove expired ones from the unlocked pool.
                if (PoolSize > this.MinSize)
                {
                    // Enumerating through a collection while removing from it throws,
                    // so the keys are copied first.
                    try
                    {
                        T[] keys = new T[unlocked.Keys.Count];
                        unlocked.Keys.CopyTo(keys, 0);

                        for (int i = 0; i < keys.Length; i++)
                        {
                            t = keys[i];
                            if (now - unlocked[t] > OBJECT_TTL)
                            {
                                if ((PoolSize > this.MinSize) && unlocked.Remove(t))
                                    Expire(t);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Continue ...
                    }
                }

                try
                {
                    IDictionaryEnumerator enumerator = locked.GetEnumerator();

                    while (enumerator.MoveNext())
                    {
                        t = (T)enumerator.Key;
                        if (now - locked[t] > OBJECT_TTL)
                        {
                            // For debugging ...
                            System.Diagnostics.Trace.WriteLine("!> Connection open for too long: " + TimeSpan.FromTicks(now - locked[t]).TotalMilliseconds + " ms");
                        }
                    }
                }
                catch (Exception)
                {
                    // Continue ...
                }
            }
        }

        /// <summary>
        /// Maximum Pool Size allowed
        /// </summary>
        public int MaxSize
        {
            get { return maxSize; }
            set
            {
                if (value <= 1)
                    throw new ArgumentOutOfRangeException("The maximum pool size must be greater or equal than 1");
                if (MinSize >= value)
                    throw new ArgumentOutOfRangeException("The maximum pool size must be greater than the minimum pool size");
                maxSize = value;
            }
        }

        /// <summary>
        /// Minimum Pool Size for the object pool
        /// </summary>
        public int MinSize
        {
            get { return minSize; }
            set
            {
                if (value <= 1)
                    throw new ArgumentOutOfRangeException("The minimal pool size must be greater or equal than 1");
                if (value >= MaxSize)
                    throw new ArgumentOutOfRangeException("The minimal pool size must be less than the maximum pool size");
                minSize = value;
            }
        }

        /// <summary>
        /// Method that will initalize the object pool.minimum number of objects specified will be initialized
        /// </summary>
        public void Init()
        {
            List<T> objectsLst = new List<T>();

            //making basic objects for the queue
            for (int i = 0; i < MinSize; i++)
                objectsLst.Add(this.GetObjectFromPool());

            foreach (T obj in objectsLst)
                this.ReturnObjectToPool(obj);
        }



        /// <summary>
        /// Method that will clean up the pool.
        /// </summary>
        public void Dispose()
        {

            lock (_syncLock)
            {

                // The timer is made once, by the singleton's constructor: a later Dispose (after
                // FreeResources and InitDBLayer again) still empties the pool of the old connections.
                if (aTime != null)
                {
                    aTime.Enabled = false;
                    aTime = null;
                }

                // Remove all objects in the unlocked pool.
                try
                {
                    // For each object in the unlocked pool.
                    T[] keys = new T[unlocked.Keys.Count];

                    unlocked.Keys.CopyTo(keys, 0);

                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (unlocked.Remove(keys[i]))
                            Expire(keys[i]);

                    }
                }
                catch (Exception ex)
                {
                    // For debugging ...
                    System.Diagnostics.Trace.WriteLine("POOL DISPOSED ERROR : " + ex);
                }
            }
        }


    }
}
