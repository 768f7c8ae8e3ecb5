using System.Threading;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// A semaphore over a fixed set of resources: Wait hands out a free one (blocking while all
    /// are taken) and Release gives it back.
    /// </summary>
    public sealed class SESemaphore
    {
        private readonly object[] m_items;
        private readonly bool[] m_taken;

        public SESemaphore(object[] items)
        {
            Assert.Argument(items, "items");
            m_items = items;
            m_taken = new bool[items.Length];
        }

        /// <summary>Waits for a free resource and takes it.</summary>
        public object Wait()
        {
            lock (m_taken)
            {
                while (true)
                {
                    for (int i = 0; i < m_items.Length; i++)
                    {
                        if (!m_taken[i])
                        {
                            m_taken[i] = true;
                            return m_items[i];
                        }
                    }
                    Monitor.Wait(m_taken);
                }
            }
        }

        /// <summary>Gives back a taken resource; false when it is not one of the set or not taken.</summary>
        public bool Release(object item)
        {
            lock (m_taken)
            {
                int i = System.Array.IndexOf(m_items, item);
                if (i < 0 || !m_taken[i])
                    return false;
                m_taken[i] = false;
                Monitor.Pulse(m_taken);
                return true;
            }
        }
    }
}
