using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Com.DrareNor.Updater.Utils
{
    /// <summary>
    /// Encrypts credentials with an RSA key kept in a named CSP key container and stores them
    /// Base64-encoded as custom config values.
    /// </summary>
    public class CredentialHelper
    {
        private static readonly byte[] _containerName = { (byte)'E', (byte)'D', (byte)'o', (byte)'c', (byte)'S', (byte)'y', (byte)'n', (byte)'c', (byte)'_', (byte)'c', (byte)'o', (byte)'n', (byte)'t', (byte)'a', (byte)'i', (byte)'n', (byte)'e', (byte)'r' };


        public static void SaveCredentials(string key, NetworkCredential creds)
        {
            CspParameters cp = new CspParameters();
            cp.KeyContainerName = Encoding.ASCII.GetString(_containerName);
            // Opens the named container, creating a key pair if none exists yet, so the same key
            // is reused for decryption.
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
            
            // PKCS#1 v1.5 with no OAEP; RSA limits the plaintext size, so long domain, user or
            // password values make Encrypt throw.
            byte[] encData = rsaProvider.Encrypt(Encoding.UTF8.GetBytes(eRoot.OuterXml), false);
            AppConfigManager.SetCustomValue(key, System.Convert.ToBase64String(encData));
        }

        /// <summary>
        /// Returns null when nothing is stored or when decryption or parsing fails, for example
        /// after the key container has been replaced.
        /// </summary>
        public static NetworkCredential GetCredentials(string key)
        {
            string values = AppConfigManager.GetCustomValue(key);
            if (string.IsNullOrEmpty(values)) return null;
            CspParameters cp = new CspParameters();
            cp.KeyContainerName = Encoding.ASCII.GetString(_containerName);

            try
            {
                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cp);
                byte[] data = rsaProvider.Decrypt(Convert.FromBase64String(values), false);

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(Encoding.UTF8.GetString(data));
                data = null;
                string domain = doc.SelectSingleNode("/Credentials/domain").InnerText;
                string username = doc.SelectSingleNode("/Credentials/username").InnerText;
                string password = doc.SelectSingleNode("/Credentials/password").InnerText;
                // An empty domain yields a credential without a domain.
                if (string.IsNullOrEmpty(domain)) return new NetworkCredential(username, password);
                return new NetworkCredential(username, password, domain);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> CH GtCRED: " + ex);
                return null;
            }
        }

    } // class
} // namespace
