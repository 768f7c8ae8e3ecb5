/*
 * Encrypts and decrypts byte ranges of any length with RSA by splitting them into blocks. Encrypt
 * cuts the plaintext into BLOCK_SIZE pieces, encrypts each with PKCS#1 v1.5 padding and
 * concatenates the ciphertexts. Decrypt cuts the input into 128-byte pieces and concatenates the
 * plaintexts. The XML key passed in replaces the provider's key on every call, so one instance
 * serves both directions.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Com.EltaNex.Common.ToolBox.Security.Cryptography
{
    public class RSAHelper
    {
        /// <summary>
        /// Ciphertext length for a 1024-bit RSA key, the size Decrypt assumes for every block.
        /// </summary>
        private const int DECRYPT_DATASIZE = 128;
        /// <summary>
        /// Plaintext bytes per Encrypt block; callers pass 117, the most PKCS#1 v1.5 padding allows
        /// under a 1024-bit key (128 minus 11).
        /// </summary>
        private readonly int BLOCK_SIZE;

        private readonly RSACryptoServiceProvider provider;
        
        public RSAHelper(int blockSize)
        {
            BLOCK_SIZE = blockSize;
            // The key comes from FromXmlString on each call.
            provider = new RSACryptoServiceProvider();
        }

        /// <summary>
        /// encrypt data
        /// </summary>
        /// <param name="publicKey">key to use for encryption</param>
        /// <param name="data">raw data</param>
        /// <param name="offset">start of the data</param>
        /// <param name="count">raw data length</param>        
        /// <returns></returns>
        public byte[] Encrypt(string publicKey, byte[] data, int offset, int count)
        {  
            provider.FromXmlString(publicKey);          
           
            using (MemoryStream str = new MemoryStream())
            {
                byte[] temp = new byte[BLOCK_SIZE];
                int i = offset;

                // Example: offset 0, count 250 and block 117 give full blocks at 0 and 117, then
                // the tail below takes the last 16 bytes, producing three ciphertexts. A count of
                // 0 returns an empty array.
                while (i + BLOCK_SIZE <= offset + count)
                {
                    Array.Copy(data, i, temp, 0, BLOCK_SIZE);
                    byte[] encrypted = provider.Encrypt(temp, false);

                    str.Write(encrypted, 0, encrypted.Length);
                    i += BLOCK_SIZE;
                }

                if (i < offset + count)
                {
                    int len = offset + count - i;
                    temp = new byte[len];
                    System.Array.Copy(data, i,temp,0, len);
                    byte[] encrypted = provider.Encrypt(temp, false);

                    str.Write(encrypted, 0, encrypted.Length);
                }

                // GetBuffer can return a longer array than the written length, so only Length
                // bytes are copied.
                byte[] result = new byte[str.Length];
                Array.Copy(str.GetBuffer(), 0, result, 0, result.Length);
                
                str.Close();
                return result;
            }
           
        }

        /// <summary>
        /// decrypt data
        /// </summary>
        /// <param name="privateKey">key to use for decryption</param>
        /// <param name="data">encrypted data</param>
        /// <param name="offset">start of the data</param>
        /// <param name="count">encrypted data length</param>
        /// <returns>decrypted data</returns>
        public byte[] Decrypt(string privateKey, byte[] data, int offset, int count)
        {
            provider.FromXmlString(privateKey);

            using (MemoryStream str = new MemoryStream())
            {
                byte[] temp = new byte[DECRYPT_DATASIZE];
                int i = offset;

                // Each 128-byte block decrypts to the up-to-117 bytes that Encrypt sealed in it,
                // so the pieces rejoin in order.
                while (i + DECRYPT_DATASIZE <= offset + count)
                {
                    Array.Copy(data, i, temp, 0, DECRYPT_DATASIZE);
                    byte[] decrypted = provider.Decrypt(temp, false);

                    str.Write(decrypted, 0, decrypted.Length);
                    i += DECRYPT_DATASIZE;
                }

                if (i < offset + count)
                {
                    int len = offset + count - i;
                    temp = new byte[len];
                    System.Array.Copy(data, i, temp, 0, len);
                    byte[] decrypted = provider.Decrypt(temp, false);

                    str.Write(decrypted, 0, decrypted.Length);
                }

                byte[] result = new byte[str.Length];
                Array.Copy(str.GetBuffer(), 0, result, 0, result.Length);
                
                str.Close();
                return result;
            }
        }
    }
}
