/*
 * Stores a NetworkCredential as an RSA-encrypted Base64 string under a custom configuration key
 * and reads it back. SaveCredentials writes domain, user name and password into a small XML
 * element and encrypts its UTF-8 bytes in chunks with the key pair held in a named CSP key
 * container. It then hands the Base64 text to AppConfigManager.SetCustomValue. GetCredentials
 * reverses each step, so both methods must open the same key container for decryption to succeed.
 */
using System;
using System.Text;
using System.Net;
using System.Xml;
using Com.EltaNex.Common.Configuration;
using System.Security.Cryptography;
using System.Diagnostics;
using System.IO;

namespace Com.DrareNor.Configuration
{
    public class CredentialHelper
    {
        /// <summary>
        /// These bytes are read as ASCII to form the key container name; both methods use it, so
        /// they reach the same persisted RSA key pair.
        /// </summary>
        static readonly byte[] _containerName = new byte[] { 69, 68, 111, 99, 83, 121, 110, 99, 95, 99, 111, 110, 116, 97, 105, 110, 101, 114 };


        public static void SaveCredentials(string key, NetworkCredential creds)
        {
            CspParameters cspParams = new CspParameters();
            cspParams.KeyContainerName = ASCIIEncoding.ASCII.GetString(_containerName);
            // Opening the provider with a named container loads the key pair stored there, or
            // creates one in that container if none exists.
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);
            // generate the XML

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Credentials");
            doc.AppendChild(root);

            XmlElement e = doc.CreateElement("domain");
            e.InnerText = creds.Domain;
            root.AppendChild(e);

            e = doc.CreateElement("username");
            e.InnerText = creds.UserName;
            root.AppendChild(e);

            e = doc.CreateElement("password");
            e.InnerText = creds.Password;
            root.AppendChild(e);


            // RSA with PKCS#1 v1.5 padding encrypts a single block, so long credential XML is
            // encrypted block by block and the blocks are concatenated.
            byte[] plain = ASCIIEncoding.UTF8.GetBytes(root.OuterXml);
            // Padding costs 11 bytes per block, so with a 1024-bit key each plaintext chunk holds
            // at most 128 - 11 = 117 bytes.
            int blockIn = rsaProvider.KeySize / 8 - 11;
            byte[] crypted;
            using (MemoryStream ms = new MemoryStream())
            {
                for (int i = 0; i < plain.Length; i += blockIn)
                {
                    // The last chunk may be shorter: 300 plaintext bytes split into 117, 117 and
                    // 66.
                    byte[] part = new byte[Math.Min(blockIn, plain.Length - i)];
                    Array.Copy(plain, i, part, 0, part.Length);
                    // Passing false selects PKCS#1 v1.5 padding; every encrypted block comes out
                    // exactly KeySize/8 bytes long, which is what lets GetCredentials split the
                    // data again.
                    byte[] enc = rsaProvider.Encrypt(part, false);
                    ms.Write(enc, 0, enc.Length);
                }
                crypted = ms.ToArray();
            }
            AppConfigManager.SetCustomValue(key, Convert.ToBase64String(crypted));

        }

        public static NetworkCredential GetCredentials(string key)
        {
            // A missing or empty entry means nothing was saved, so the result is null.
            string cr = AppConfigManager.GetCustomValue(key);
            if (string.IsNullOrEmpty(cr))
                return null;

            CspParameters cspParams = new CspParameters();
            cspParams.KeyContainerName = ASCIIEncoding.ASCII.GetString(_containerName);
            try
            {
                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);
                byte[] data = Convert.FromBase64String(cr);
                // Each ciphertext block is one modulus long, e.g. 128 bytes for a 1024-bit key;
                // 300 plaintext bytes became 3 blocks, or 384 bytes.
                int blockOut = rsaProvider.KeySize / 8;
                byte[] buffer;
                using (MemoryStream ms = new MemoryStream())
                {
                    for (int i = 0; i < data.Length; i += blockOut)
                    {
                        byte[] part = new byte[Math.Min(blockOut, data.Length - i)];
                        Array.Copy(data, i, part, 0, part.Length);
                        byte[] dec = rsaProvider.Decrypt(part, false);
                        ms.Write(dec, 0, dec.Length);
                    }
                    buffer = ms.ToArray();
                }
                XmlDocument d = new XmlDocument();
                // With no resolver, external entities and DTDs are not fetched while parsing.
                d.XmlResolver = null;
                d.LoadXml(ASCIIEncoding.UTF8.GetString(buffer));
                buffer = null;


                // If an element is missing, SelectSingleNode yields null and InnerText throws; the
                // catch below turns that into a null result.
                string domain = d.SelectSingleNode("/Credentials/domain").InnerText;
                string username = d.SelectSingleNode("/Credentials/username").InnerText;
                string pwd = d.SelectSingleNode("/Credentials/password").InnerText;

                // An empty domain produces a credential without a domain part.
                if (string.IsNullOrEmpty(domain))
                    return new NetworkCredential(username, pwd);

                return new NetworkCredential(username, pwd, domain);
            }
            catch (Exception ex)
            {
                // Bad Base64, a different key pair or malformed XML all end here, so callers get
                // null for unreadable data just as for a missing entry.
                Trace.WriteLine("!> CH GtCRED: " + ex);

                return null;
            }
        }
    }
}
