using System.Collections.Generic;
using System.Threading;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// A queue of at most capacity items: Enqueue waits while it is full, Dequeue while it is empty.
    /// It locks and waits on itself, so a caller holding lock(queue) lets the other side in while it
    /// waits.
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly Queue<T> m_queue = new Queue<T>();
        private readonly int m_capacity;

        public BlockingQueue(int capacity)
        {
            m_capacity = capacity;
        }

        public int Count
        {
            get { lock (this) return m_queue.Count; }
        }

        public void Enqueue(T item)
        {
            lock (this)
            {
                while (m_queue.Count >= m_capacity) Monitor.Wait(this);
                m_queue.Enqueue(item);
                Monitor.PulseAll(this);
            }
        }

        public T Dequeue()
        {
            lock (this)
            {
                while (m_queue.Count == 0) Monitor.Wait(this);
                T item = m_queue.Dequeue();
                Monitor.PulseAll(this);
                return item;
            }
        }

        /// <summary>
        /// The first item, left in the queue; throws InvalidOperationException when it is empty.
        /// </summary>
        public T Peek()
        {
            lock (this) return m_queue.Peek();
        }
    }
}
