using System;

namespace Com.EltaNex.Common.ToolBox
{
    public static class ByteArrayHelper
    {
        /// <summary>
        /// True for null, an empty array or an array of zeros only.
        /// </summary>
        public static bool IsEmpty(byte[] a)
        {
            if (a == null) return true;
            foreach (byte b in a) if (b != 0) return false;
            return true;
        }

        /// <summary>
        /// Same length and bytes; two nulls are equal.
        /// </summary>
        public static bool AreEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null) return a == b;
            return AreEquals(a, b, 0, b.Length);
        }

        /// <summary>
        /// Compares a with the count bytes of b that start at offset.
        /// </summary>
        public static bool AreEquals(byte[] a, byte[] b, int offset, int count)
        {
            if (a == null || b == null || a.Length != count || offset < 0 || offset + count > b.Length) return false;
            for (int i = 0; i < count; i++) if (a[i] != b[offset + i]) return false;
            return true;
        }
    }
}
