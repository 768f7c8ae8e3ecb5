using System;
using System.Collections;
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using ZalreTix.Remote.Server;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Base of the presentation model's lists: items keyed by their Id, filled once by LoadItems
    /// from the root's services, then kept current by the observers through Add and Remove.
    /// </summary>
    public abstract class PMCollection<T> : IEnumerable<T> where T : class, IPMObject
    {
        private readonly List<T> items = new List<T>();
        private bool loaded;

        protected PromptFactory PromptFactory { get { return PMZalreTix.Root.PromptFactory; } }
        protected IRemoteServer RemoteServer { get { return PMZalreTix.Root.RemoteServer; } }
        protected IXGroupService GroupService { get { return PMZalreTix.Root.GroupService; } }
        protected IXPeerService PeerService { get { return PMZalreTix.Root.PeerService; } }

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public T this[int index]
        {
            get { lock (items) return items[index]; }
        }

        /// <summary>
        /// The item with this id, or null.
        /// </summary>
        public T this[Guid id]
        {
            get
            {
                lock (items)
                    return items.Find(item => item.Id == id);
            }
        }

        /// <summary>
        /// Loads the items on first call; a forced call loads again from the services.
        /// </summary>
        public void LoadItems(bool force)
        {
            if (loaded && !force)
                return;
            loaded = true;
            LoadItems();
        }

        protected abstract void LoadItems();

        public virtual void UnRegisterEvents()
        {
        }

        /// <summary>
        /// An item whose id is already listed is not added twice.
        /// </summary>
        public void Add(T item)
        {
            if (item == null)
                return;
            lock (items)
            {
                if (items.Exists(i => i.Id == item.Id))
                    return;
                items.Add(item);
            }
        }

        public bool Remove(Guid id)
        {
            lock (items)
                return items.RemoveAll(item => item.Id == id) > 0;
        }

        public void Clear()
        {
            lock (items)
                items.Clear();
        }

        public static void Add(PMCollection<T> collection, T item)
        {
            if (collection != null)
                collection.Add(item);
        }

        public static void Remove(PMCollection<T> collection, Guid id)
        {
            if (collection != null)
                collection.Remove(id);
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (items)
                return new List<T>(items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
