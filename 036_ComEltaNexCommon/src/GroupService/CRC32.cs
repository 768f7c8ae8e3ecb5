namespace Com.EltaNex.Common.SearchEngine
{
    /// <summary>
    /// CRC-32 (IEEE 802.3) lookup table, built once when the group service starts.
    /// </summary>
    public static class CRC32
    {
        private static uint[] m_table;

        public static void Init()
        {
            if (m_table != null)
                return;
            uint[] t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            m_table = t;
        }
    }
}
