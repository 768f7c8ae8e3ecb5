/*
 * Holds a symmetric key and its IV as one serializable value, set at construction.
 */
using System;

namespace Com.EltaNex.Common.ToolBox.Security.Cryptography
{
    /// <summary>
    /// The symmetric key and IV of a group.
    /// </summary>
    [Serializable]
    public class Credit
    {
        private readonly byte[] m_key;
        private readonly byte[] m_iv;

        public Credit(byte[] key, byte[] iv)
        {
            // The arrays are stored as given, not copied, so a caller's later changes show through
            // Key and IV.
            m_key = key;
            m_iv = iv;
        }

        public byte[] Key
        {
            get { return m_key; }
        }

        public byte[] IV
        {
            get { return m_iv; }
        }
    }
}
