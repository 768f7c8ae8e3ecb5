using System;
using System.IO;
using System.Security.Cryptography;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// AES streams keyed by a password and a salt of at least 8 bytes. Both streams write into s:
    /// the encrypt stream writes cipher text, the decrypt stream plain text.
    /// </summary>
    public static class AES
    {
        public static CryptoStream GetEncryptStream(Stream s, String password, byte[] salt)
        {
            using (SymmetricAlgorithm a = Create(password, salt))
                return new CryptoStream(s, a.CreateEncryptor(), CryptoStreamMode.Write);
        }

        public static CryptoStream GetDecryptStream(Stream s, String password, byte[] salt)
        {
            using (SymmetricAlgorithm a = Create(password, salt))
                return new CryptoStream(s, a.CreateDecryptor(), CryptoStreamMode.Write);
        }

        private static SymmetricAlgorithm Create(String password, byte[] salt)
        {
            Rijndael a = Rijndael.Create();
            using (Rfc2898DeriveBytes db = new Rfc2898DeriveBytes(password, salt, 1000))
            {
                a.Key = db.GetBytes(32);
                a.IV = db.GetBytes(16);
            }
            return a;
        }
    }
}
