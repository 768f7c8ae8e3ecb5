using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// MD5 of a content as 32 hexadecimal digits (the documents' signature).
    /// </summary>
    public static class MD5Signature
    {
        public static String Process(byte[] data)
        {
            using (MD5 md5 = MD5.Create()) return ToHex(md5.ComputeHash(data));
        }

        /// <summary>
        /// Signs the whole stream from its start and leaves it at its start.
        /// </summary>
        public static String Process(Stream s)
        {
            if (s.CanSeek) s.Seek(0, SeekOrigin.Begin);
            String sign;
            using (MD5 md5 = MD5.Create()) sign = ToHex(md5.ComputeHash(s));
            if (s.CanSeek) s.Seek(0, SeekOrigin.Begin);
            return sign;
        }

        public static String Process(String path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) return Process(fs);
        }

        private static String ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
