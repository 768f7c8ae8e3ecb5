using System;
using Com.EltaNex.Common.ToolBox;
using System.Xml;
using System.IO;

namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// This class save the configuration in the specified XML file 
    /// </summary>
    public class XMLConfigStorage : AConfigStorage
    {
        private readonly string _xmlPath;
        private readonly XmlDocument _document;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlPath">Path of the XML configuration file</param>
        public XMLConfigStorage(string xmlPath)
        {
            Assert.Argument(xmlPath, "xmlPath");

            _xmlPath = xmlPath;
            _document = new XmlDocument();
            _document.XmlResolver = null;


            // A missing file starts an empty document; it is written only on the first Save or
            // Delete.
            if (File.Exists(_xmlPath))
                _document.Load(_xmlPath);
            else
            {
                XmlElement root = _document.CreateElement("Configuration");
                _document.AppendChild(root);
            }
        }



        #region Interface methods

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Store the Key, Value in the XML file
        /// </summary>
        /// <param name="key">Name of key</param>
        /// <param name="value">Name of Value</param>
        public override void Save(string key, string value)
        {
            Assert.Argument(key, "key");
            // Characters that would break the XPath literal are rejected in the key before any
            // lookup; the value is written as text, which escapes it.
            assertXML(key);

            // Saving null deletes the key, so Get gives null for it again.
            if (value == null)
                Delete(key);
            else if (ContainsKey(key))
            {
                XmlNode item = _document.SelectSingleNode("/Configuration/key[@id = '" + key + "']");
                item.InnerText = value;
            }
            else
            {
                XmlElement item = _document.CreateElement("key");
                item.SetAttribute("id", key);
                // FirstChild is assumed to be the Configuration root, so the file must not start
                // with a declaration or comment.
                _document.FirstChild.AppendChild(item);

                XmlText node = _document.CreateTextNode(value);
                item.AppendChild(node);
            }

            // Every change is written to disk at once.
            _document.Save(_xmlPath);
        }

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Delete the key entry in the XML file
        /// </summary>
        /// <param name="key">Name of key</param>
        public override void Delete(string key)
        {
            Assert.Argument(key, "key");
            assertXML(key);

            if (ContainsKey(key))
            {
                _document.FirstChild.RemoveChild(_document.SelectSingleNode(string.Format("/Configuration/key[@id = '{0}']", key)));
                _document.Save(_xmlPath);
            }
        }

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Return the stored value corresponding to the key
        /// If the Key-value doesn't exist in Storage, return null;
        /// </summary>
        /// <param name="key">Name of key</param>
        /// <returns>Return value of key</returns>
        public override string Get(string key)
        {
            Assert.Argument(key, "key");
            assertXML(key);

            return ContainsKey(key) ? _document.SelectSingleNode(string.Format("/Configuration/key[@id = '{0}']", key)).InnerText : null;
        }

        /// <summary>
        /// Implements the abstract AConfigStorage's method
        /// Test the existance of the key into the config
        /// </summary>
        /// <param name="key"></param>
        /// <returns>true if the key exists</returns>
        public override bool ContainsKey(string key)
        {
            Assert.Argument(key, "key");
            assertXML(key);

            return !(_document.SelectSingleNode(string.Format("/Configuration/key[@id = '{0}']", key)) == null);
        }

        private static void assertXML(string s)
        {
            // Example: a key "a/b" or "it's" throws instead of being stored.
            string specialChars = "&#'<>/";
            foreach (char c in s)
            {
                if (specialChars.IndexOf(c) > -1)
                    throw new Exception("String not accepted (Do not use &#'<>/ )");
            }
        }

        #endregion
    }
}
