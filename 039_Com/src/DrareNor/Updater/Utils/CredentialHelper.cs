/*
 * Stores a NetworkCredential in the application's configuration in encrypted form and reads it
 * back. SaveCredentials writes domain, user name and password into a small XML fragment. It
 * RSA-encrypts the UTF-8 bytes in key-sized blocks and saves the base64 result under the given key
 * through AppConfigManager. GetCredentials reverses those steps. Both methods open the same named
 * CSP key container, so only that persisted key pair can decrypt what was saved.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using System.Text;
using System.Net;
using System.IO;

namespace Com.DrareNor.Updater.Utils
{
    public class CredentialHelper
    {
        /// <summary>
        /// Turned into the key container name with ASCII decoding; saving and reading must use the
        /// same container, or stored values can no longer be decrypted.
        /// </summary>
        private static readonly byte[] _containerName = { 0x45, 0x44, 0x6F, 0x63, 0x53, 0x79, 0x6E, 0x63, 0x5F, 0x63, 0x6F, 0x6E, 0x74, 0x61, 0x69, 0x6E, 0x65, 0x72 };

        /// <summary>
        /// Save the credentials in node 'Credentials'
        /// <domain />
        /// <username />
        /// <password />
        /// </summary>
        public static void SaveCredentials(string key, NetworkCredential creds)
        {
            //CspParameters
            CspParameters cp = new CspParameters();
            cp.KeyContainerName = Encoding.ASCII.GetString(_containerName);

            //varialbe initializations
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cp);

            //xml to protect
            XmlDocument xmldoc = new XmlDocument();
            // The XML shape is <Credentials><domain/><username/><password/></Credentials>, which
            // GetCredentials reads back by these exact paths.
            XmlElement xmlelCredentials = xmldoc.CreateElement("Credentials");
            xmldoc.AppendChild(xmlelCredentials);

            XmlElement xmlCredential = xmldoc.CreateElement("domain");
            xmlCredential.InnerText = creds.Domain;
            xmlelCredentials.AppendChild(xmlCredential);

            xmlCredential = xmldoc.CreateElement("username");
            xmlCredential.InnerText = creds.UserName;
            xmlelCredentials.AppendChild(xmlCredential);

            xmlCredential = xmldoc.CreateElement("password");
            xmlCredential.InnerText = creds.Password;
            xmlelCredentials.AppendChild(xmlCredential);

            // Encrypt the content
            byte[] cipherbytes = EncryptInBlocks(rsaProvider, Encoding.UTF8.GetBytes(xmlelCredentials.OuterXml));

            // The stored value is the base64 of the concatenated RSA blocks.
            AppConfigManager.SetCustomValue(key, Convert.ToBase64String(cipherbytes));
        }

        public static NetworkCredential GetCredentials(string key)
        {
            string value = AppConfigManager.GetCustomValue(key);

            // Missing or empty values return null without opening the key container.
            if (string.IsNullOrEmpty(value))
                return null;

            //CspParameters
            CspParameters cp = new CspParameters();
            cp.KeyContainerName = Encoding.ASCII.GetString(_containerName);

            try
            {
                //varialbe initializations
                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cp);

                // Decrypt the content
                byte[] planbytes = DecryptInBlocks(rsaProvider, Convert.FromBase64String(value));
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, loading the decrypted text cannot fetch any external DTDs or
                // entities.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(Encoding.UTF8.GetString(planbytes));
                planbytes = null;

                // A missing element makes SelectSingleNode return null, and the following
                // InnerText throws; the catch below turns that into a null result.
                string s_domain = xmldoc.SelectSingleNode("/Credentials/domain").InnerText;
                string s_username = xmldoc.SelectSingleNode("/Credentials/username").InnerText;
                string s_password = xmldoc.SelectSingleNode("/Credentials/password").InnerText;

                // An empty domain uses the two-argument constructor, so the credential carries no
                // domain.
                if (string.IsNullOrEmpty(s_domain))
                    return new NetworkCredential(s_username, s_password);
                else
                    return new NetworkCredential(s_username, s_password, s_domain);
            }
            catch (Exception e)
            {
                // Any failure, such as bad base64, a wrong key or malformed XML, is traced and
                // reported to the caller as null.
                System.Diagnostics.Trace.WriteLine("!> CH GtCRED: " + e);
                return null;
            }
        }

        private static byte[] EncryptInBlocks(RSACryptoServiceProvider rsa, byte[] data)
        {
            // PKCS#1 v1.5 padding (fOAEP false) takes 11 bytes of each block. With a 1024-bit key
            // that leaves 128-11=117 plaintext bytes, so 300 bytes split into 117, 117 and 66.
            int blockSize = rsa.KeySize / 8 - 11;
            MemoryStream ms = new MemoryStream();
            for (int offset = 0; offset < data.Length; offset += blockSize)
            {
                int len = Math.Min(blockSize, data.Length - offset);
                byte[] block = new byte[len];
                Array.Copy(data, offset, block, 0, len);
                // Every ciphertext block is exactly KeySize/8 bytes, whatever the input length,
                // which is what lets DecryptInBlocks split the data again.
                byte[] enc = rsa.Encrypt(block, false);
                ms.Write(enc, 0, enc.Length);
            }
            return ms.ToArray();
        }

        private static byte[] DecryptInBlocks(RSACryptoServiceProvider rsa, byte[] data)
        {
            // Splits on the full modulus size, 128 bytes for a 1024-bit key; the 384 bytes from
            // the 300-byte example give three blocks. A length that isn't a multiple leaves a
            // short last block, which Decrypt rejects.
            int blockSize = rsa.KeySize / 8;
            MemoryStream ms = new MemoryStream();
            for (int offset = 0; offset < data.Length; offset += blockSize)
            {
                int len = Math.Min(blockSize, data.Length - offset);
                byte[] block = new byte[len];
                Array.Copy(data, offset, block, 0, len);
                byte[] dec = rsa.Decrypt(block, false);
                ms.Write(dec, 0, dec.Length);
            }
            return ms.ToArray();
        }
    }
}
