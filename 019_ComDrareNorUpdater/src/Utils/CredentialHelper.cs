/*
 * Stores a NetworkCredential as a custom value in the user configuration. The domain, user name
 * and password are placed in a small XML document, encrypted with an RSA key kept in a named CSP
 * key container, Base64-encoded and saved through AppConfigManager.SetCustomValue under the
 * caller's key. GetCredentials reverses these steps with the same container name and returns null
 * when any step fails.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Com.DrareNor.Updater.Utils
{
    public class CredentialHelper
    {
        /// <summary>
        /// Converted with ASCII into the key container name. Saving and loading must use the same
        /// name, or decryption fails.
        /// </summary>
        private static readonly byte[] _containerName = { (byte)'E', (byte)'D', (byte)'o', (byte)'c', (byte)'S', (byte)'y', (byte)'n', (byte)'c', (byte)'_', (byte)'c', (byte)'o', (byte)'n', (byte)'t', (byte)'a', (byte)'i', (byte)'n', (byte)'e', (byte)'r' };


        public static void SaveCredentials(string key, NetworkCredential creds)
        {
            CspParameters cp = new CspParameters();
            cp.KeyContainerName = Encoding.ASCII.GetString(_containerName);
            // Opening the provider with a container name loads the key pair stored there,
            // generating and persisting one on first use.
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cp);

            XmlDocument doc = new XmlDocument();
            XmlElement eRoot = doc.CreateElement("Credentials");
            doc.AppendChild(eRoot);
            XmlElement eDomain = doc.CreateElement("domain");
            eDomain.InnerText = creds.Domain;
            eRoot.AppendChild(eDomain);
            eDomain = doc.CreateElement("username");
            eDomain.InnerText = creds.UserName;
            eRoot.AppendChild(eDomain);
            eDomain = doc.CreateElement("password");
            eDomain.InnerText = creds.Password;
            eRoot.AppendChild(eDomain);
            
            // PKCS#1 v1.5 with no OAEP; RSA limits the plaintext size, so the XML is encrypted
            // block by block and the blocks are concatenated.
            byte[] encData = EncryptInBlocks(rsaProvider, Encoding.UTF8.GetBytes(eRoot.OuterXml));
            // Replaces any earlier value stored under the same key.
            AppConfigManager.SetCustomValue(key, System.Convert.ToBase64String(encData));
        }

        public static NetworkCredential GetCredentials(string key)
        {
            string values = AppConfigManager.GetCustomValue(key);
            // When nothing is stored, this returns null without opening the key container.
            if (string.IsNullOrEmpty(values)) return null;
            CspParameters cp = new CspParameters();
            cp.KeyContainerName = Encoding.ASCII.GetString(_containerName);

            try
            {
                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cp);
                byte[] data = DecryptInBlocks(rsaProvider, Convert.FromBase64String(values));

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(Encoding.UTF8.GetString(data));
                data = null;
                // A missing element makes SelectSingleNode return null, and the catch below then
                // returns null.
                string domain = doc.SelectSingleNode("/Credentials/domain").InnerText;
                string username = doc.SelectSingleNode("/Credentials/username").InnerText;
                string password = doc.SelectSingleNode("/Credentials/password").InnerText;
                // An empty domain element leads to the two-argument constructor.
                if (string.IsNullOrEmpty(domain)) return new NetworkCredential(username, password);
                return new NetworkCredential(username, password, domain);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> CH GtCRED: " + ex);
                return null;
            }
        }

        private static byte[] EncryptInBlocks(RSACryptoServiceProvider rsa, byte[] data)
        {
            // PKCS#1 v1.5 padding takes 11 bytes. With a 1024-bit key each block holds at most 117
            // plaintext bytes and becomes 128 ciphertext bytes, so 300 bytes of XML split into
            // 117, 117 and 66 and yield 384 bytes.
            return InBlocks(data, rsa.KeySize / 8 - 11, block => rsa.Encrypt(block, false));
        }

        private static byte[] DecryptInBlocks(RSACryptoServiceProvider rsa, byte[] data)
        {
            // Every ciphertext block is exactly KeySize/8 bytes, so cutting at that size recovers
            // the blocks that EncryptInBlocks produced.
            return InBlocks(data, rsa.KeySize / 8, block => rsa.Decrypt(block, false));
        }

        private static byte[] InBlocks(byte[] data, int blockSize, Func<byte[], byte[]> transform)
        {
            MemoryStream ms = new MemoryStream();
            // Empty input returns an empty array. Only the last block can be shorter than
            // blockSize.
            for (int offset = 0; offset < data.Length; offset += blockSize)
            {
                byte[] block = new byte[Math.Min(blockSize, data.Length - offset)];
                Array.Copy(data, offset, block, 0, block.Length);
                byte[] result = transform(block);
                ms.Write(result, 0, result.Length);
            }
            return ms.ToArray();
        }

    } // class
} // namespace
