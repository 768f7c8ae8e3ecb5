using System;
using System.Collections;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// A fixed number of bits (one per message fragment), serializable to keep a transfer's state.
    /// </summary>
    [Serializable]
    public class BitMap
    {
        private readonly BitArray m_bits;

        public BitMap(int size)
        {
            m_bits = new BitArray(size);
        }

        public bool this[int n]
        {
            get { return m_bits[n]; }
            set { m_bits[n] = value; }
        }

        public int InitialSize
        {
            get { return m_bits.Length; }
        }

        /// <summary>
        /// The number of 32-bit words that hold the bits.
        /// </summary>
        public int SizeIndex
        {
            get { return (m_bits.Length + 31) / 32; }
        }

        public long TrueCount
        {
            get
            {
                long c = 0;
                for (int i = 0; i < m_bits.Length; i++) if (m_bits[i]) c++;
                return c;
            }
        }

        public long FalseCount
        {
            get { return m_bits.Length - TrueCount; }
        }

        public void Fill(bool value)
        {
            m_bits.SetAll(value);
        }

        /// <summary>
        /// Index of the first set bit, -1 when none is set.
        /// </summary>
        public long First()
        {
            return Next(-1);
        }

        /// <summary>
        /// Index of the first set bit after n, -1 when none follows.
        /// </summary>
        public long Next(long n)
        {
            for (long i = n + 1; i < m_bits.Length; i++) if (m_bits[(int)i]) return i;
            return -1;
        }
    }
}
