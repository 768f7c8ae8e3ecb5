using System;
using System.Security.Cryptography;
using System.Text;

namespace Com.EltaNex.Common.ToolBox.Security.Cryptography
{
    public static class SymmetricHelper
    {
        public static String ArrayToHexString(byte[] a)
        {
            StringBuilder sb = new StringBuilder(a.Length * 2);
            foreach (byte b in a) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// A key of the default size of algorithm algoName, derived from the password with the hash
        /// hashName. The same password always gives the same key.
        /// </summary>
        public static byte[] CreatePasswordKey(String password, String algoName, String hashName)
        {
            int size;
            using (SymmetricAlgorithm sa = SymmetricAlgorithm.Create(algoName)) size = sa.KeySize / 8;
            using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, null, hashName, 100))
                return pdb.GetBytes(size);
        }

        public static byte[] CryptData(SymmetricAlgorithm sa, byte[] data, int offset, int count)
        {
            using (ICryptoTransform t = sa.CreateEncryptor()) return t.TransformFinalBlock(data, offset, count);
        }

        /// <summary>
        /// Throws CryptographicException when the key is not the one the data was crypted with.
        /// </summary>
        public static byte[] DeCryptData(SymmetricAlgorithm sa, byte[] data, int offset, int count)
        {
            using (ICryptoTransform t = sa.CreateDecryptor()) return t.TransformFinalBlock(data, offset, count);
        }
    }
}
