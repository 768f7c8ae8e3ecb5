/*
 * Reads a license certificate XML file once, in the constructor, and exposes its fields as
 * read-only strings, a name/value array of system identifiers and a dictionary of custom
 * information. Each section is looked up by tag name anywhere in the document and read only when
 * exactly one such element exists; otherwise its field stays null. An exception during loading or
 * parsing ends the read early, leaving SuccessfulRead false while keeping whatever fields were
 * already filled, so callers check that flag before using the values.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
namespace AppLicenseLib.DLSC
{
    public class DLSCFile
    {
        private const string CSIGNATUREVALUE = "SignatureValue";
        private const string CAPPLICATION = "Application";
        /// <summary>
        /// Used only as the attribute name read from each SystemIdentifiers and CustomInformation
        /// child; the application name itself is taken from the Application element's first child.
        /// </summary>
        private const string CAPPLICATIONNAME = "Name";
        private const string CSYSTEMIDENTIFIERS = "SystemIdentifiers";
        private const string CSYSTEMIDENTIFIERSMACHINENAME = "MachineName";
        private const string CSYSTEMIDENTIFIERSROOTVOLUMEID = "RootVolumeID";
        private const string CSYSTEMIDENTIFIERSNICMAC = "NICMAC";
        private const string CINSTALLATIONDATE = "InstallationDate";
        private const string CINSTALLKEY = "InstallKey";
        private const string CUNIQUEINSTALLATION = "UniqueInstallation";
        private const string CEXPIRATIONDATE = "ExpirationDate";
        private const string CSERVERDATA = "ServerData";
        private const string CCUSTOMINFORMATION = "CustomInformation";
        private const string CUNIQUEINSTALLATIONGUID= "GUID";
        private const string CUNIQUEINSTALLATIONRUNTIMEKEY= "RuntimeKey";

        private string m_SignatureValue;
        private string m_ApplicationName;
        private string m_InstallationDate;
        private string m_InstallKey;
        private string m_UniqueInstallationGUID;
        private string m_UniqueInstallationRuntimeKey;
        private string m_ExpirationDate;
        private string m_ServerData;
        private StringDictionary m_CustomInformation;
        private SystemIdentifiers[] m_SystemIdentifiers;
        /// <summary>
        /// Becomes true only after every section has been parsed without an exception.
        /// </summary>
        private bool m_SuccessfulRead;
        private readonly string m_DLSCFile;
        /// <summary>
        /// Parsing happens here, so constructing the object does the file I/O; a missing or
        /// malformed file does not throw but leaves SuccessfulRead false.
        /// </summary>
        public DLSCFile(string dlscfile)
        {
            m_DLSCFile = dlscfile;
            m_SuccessfulRead = false;
            ParseDLSCFile();
        }
        public string SignatureValue 
        {
            get { return m_SignatureValue; }
        }
        public string ApplicationName
        {
            get { return m_ApplicationName; }
        }
        public SystemIdentifiers[] SystemID
        {
            get { return m_SystemIdentifiers; }
        }
        public StringDictionary CustomInformation
        {
            get { return m_CustomInformation; }
        }
        public string InstallationDate
        {
            get { return m_InstallationDate; }
        }
        public string InstallKey
        {
            get { return m_InstallKey; }
        }
        public string UniqueInstallationGUID
        {
            get { return m_UniqueInstallationGUID; }
        }
        public string UniqueInstallationRuntimeKey
        {
            get { return m_UniqueInstallationRuntimeKey; }
        }
        public string ExpirationDate
        {
            get { return m_ExpirationDate; }
        }
        public string ServerData
        {
            get { return m_ServerData; }
        }
        public bool SuccessfulRead
        {
            get { return m_SuccessfulRead; }
        }
        private void ParseDLSCFile()
        {
            XmlDocument myDoc = new XmlDocument();
            try
            {
                // A load failure, like any later one, is caught below and ends parsing.
                myDoc.Load(m_DLSCFile);
                
                // Read signature value
                XmlNodeList nodeList = myDoc.GetElementsByTagName(CSIGNATUREVALUE);
                // ChildNodes[0].Value is the text of the first child; an element with no children
                // makes this throw, which aborts the whole parse.
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    m_SignatureValue = nodeList.Item(0).ChildNodes[0].Value; 
                }
                // Read application name
                nodeList = myDoc.GetElementsByTagName(CAPPLICATION);
                XmlNode node,node1;
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    node1 = nodeList.Item(0);
                    node = node1.FirstChild;
                    // InnerXml keeps markup, so escaped characters come back escaped rather than
                    // as plain text.
                    m_ApplicationName = node.InnerXml;
                }
                // Read system identifiers
                nodeList = myDoc.GetElementsByTagName(CSYSTEMIDENTIFIERS);
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    // Every child node is counted, comments included; each one must carry a Name
                    // attribute and a child node, otherwise the access throws and the parse stops.
                    int count = nodeList.Item(0).ChildNodes.Count;
                    if (count > 0)
                    {
                        // e.g. three identifier children give a three-element array filled in
                        // document order; with no children the array stays null.
                        m_SystemIdentifiers = new SystemIdentifiers[count];
                        int index = 0;
                        foreach (XmlNode sysNode in nodeList.Item(0).ChildNodes)
                        {
                            m_SystemIdentifiers[index] = new SystemIdentifiers();
                            m_SystemIdentifiers[index].Name = sysNode.Attributes[CAPPLICATIONNAME].Value;
                            m_SystemIdentifiers[index].Value = sysNode.FirstChild.Value;
                            index++;
                        }
                    }
                }
                // Read custom information
                nodeList = myDoc.GetElementsByTagName(CCUSTOMINFORMATION);
                string name,value;
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    int count = nodeList.Item(0).ChildNodes.Count;
                    if (count > 0)
                    {
                        m_CustomInformation = new StringDictionary();
                        foreach (XmlNode customNode in nodeList.Item(0).ChildNodes)
                        {
                            name = customNode.Attributes[CAPPLICATIONNAME].Value;
                            value = customNode.FirstChild.Value;
                            // Duplicate names keep the first value: entries A=1 then A=2 leave A
                            // mapped to 1. StringDictionary keys are case-insensitive, so names
                            // differing only in case also count as duplicates.
                            if (!(m_CustomInformation.ContainsKey(name)))
                            {
                                m_CustomInformation.Add(name,value);
                            }
                        }
                    }
                }
                // Installation Date
                nodeList = myDoc.GetElementsByTagName(CINSTALLATIONDATE);
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    m_InstallationDate = nodeList.Item(0).ChildNodes[0].Value;
                }
                // Install Key
                nodeList = myDoc.GetElementsByTagName(CINSTALLKEY);
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    m_InstallKey = nodeList.Item(0).ChildNodes[0].Value;
                }
                // Unique information
                nodeList = myDoc.GetElementsByTagName(CUNIQUEINSTALLATION);
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    // Expects the GUID element first and the runtime key as its next sibling, so
                    // order in the file matters, not tag names; a missing second child throws.
                    node1 = nodeList.Item(0);
                    node = node1.FirstChild;
                    m_UniqueInstallationGUID = node.InnerXml;
                    node = node.NextSibling;
                    m_UniqueInstallationRuntimeKey = node.InnerXml;
                }
                // Expiration Date
                nodeList = myDoc.GetElementsByTagName(CEXPIRATIONDATE);
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    m_ExpirationDate = nodeList.Item(0).ChildNodes[0].Value;
                }
                // ServerData
                nodeList = myDoc.GetElementsByTagName(CSERVERDATA);
                if ((nodeList != null) && (nodeList.Count == 1))
                {
                    m_ServerData = nodeList.Item(0).ChildNodes[0].Value;
                }
            }
            catch (Exception)
            {
                return;
            }
            m_SuccessfulRead = true;
        }
    }
    /// <summary>
    /// Name/value pair filled from one SystemIdentifiers child: Name from its Name attribute, Value
    /// from its first child's text.
    /// </summary>
    public class SystemIdentifiers
    {
        private string m_Name;
        private string m_Value;
        public string Name
        {
            set { m_Name = value; }
            get { return m_Name; }
        }
        public string Value
        {
            set { m_Value = value; }
            get { return m_Value; }
        }
    }
}
