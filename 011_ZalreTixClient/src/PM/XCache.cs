using System;
using System.Collections.Generic;
using System.Linq;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.PM
{
   /// <summary>
    /// A cache to speed up DTO access
   /// </summary>
   /// <typeparam name="T"></typeparam>
    public class XCache<T> where T : IXObject
    {
        /// <summary>
        /// Enable the cache or not
        /// </summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        /// <summary>
        /// Clear the cache
        /// </summary>
        public void Clear()
        {
            lock (this.data)
            {
                this.data.Clear();
            }
        }

        /// <summary>
        /// Store a DTO in the cache
        /// </summary>
        /// <param name="item"></param>
        /// <returns>the stored DTO</returns>
        public T Update(T item)
        {
            if (item == null)
            {
                // A null item is not stored and yields the type's default.
                return default(T);
            }
            else
            {
                this[item.Id] = item;
                return item;
            }
        }

        /// <summary>
        /// Remove a DTO from the cache
        /// </summary>
        /// <param name="id"></param>
        public void Remove(Guid id)
        {
            lock (this.data)
            {
                if (this.data.ContainsKey(id))
                    this.data.Remove(id);
            }
        }

        /// <summary>
        /// Store a list of DTOs in the cache
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public IList<T> Update(IEnumerable<T> list)
        {
            List<T> result = new List<T>();
            lock (this.data)
            {
                if (list != null)
                {
                    foreach (T item in list)
                    {
                        if (item == null)
                            continue;

                        this[item.Id] = item;
                        // The returned items are the cached instances, which may be older objects
                        // updated in place rather than the ones passed in.
                        result.Add(this[item.Id]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// the DTO stored in the cache 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T this[Guid id]
        {
            get
            {
                lock (this.data)
                {
                    if (this.data.ContainsKey(id))
                        return this.data[id];
                    else
                        return default(T);
                }
            }

            set
            {
                lock (this.data)
                {
                    if (this.data.ContainsKey(id))
                    {
                        // An existing entry keeps its object identity and absorbs the new values
                        // through Update, so holders of the cached instance see the change.
                        this.data[id].Update(value);
                    }
                    else
                    {
                        // Locking on the private dictionary serializes all reads and writes;
                        // Enabled is not consulted by any member here.
                        this.data[id] = (T)value;
                    }
                }
            }
        }

        private bool enabled = true;
        private readonly Dictionary<Guid, T> data = new Dictionary<Guid, T>();
    }
}
