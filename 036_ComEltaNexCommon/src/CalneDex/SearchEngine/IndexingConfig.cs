/*
 * Maps three string property keys onto the search client given to the constructor, so that its
 * Enabled flag and its NonIndexColor can be read and written as text. GetValue converts the
 * client's values to strings, and SetValue parses strings back, using a default when parsing
 * fails. A key that matches no case is ignored on write and yields null on read. Every key is
 * reported as persistent, and the init hooks do nothing.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Configuration;
using SEInterfaces.SearchEngine;
using System.Drawing;

namespace Com.EltaNex.Common.CalneDex.SearchEngine
{
    /// <summary>
    /// Configuration of the search index.
    /// </summary>
    internal class IndexingConfig : IInitializable
    {
        /// <summary>
        /// Built on the first call to GetPropertyKeys and then returned as the same instance, so a
        /// caller that edits the list changes what later calls see.
        /// </summary>
        List<string> m_propertyKeys;
        readonly ISESearchClient m_searchClient;

        public event EventHandler<PropertyChangeEventArgs> PropertyChanged;

        /// <summary>
        /// Creates the configuration for the given search client.
        /// </summary>
        /// <param name="searchClient"></param>
        public IndexingConfig(ISESearchClient searchClient)
        {
            // Rejecting null here lets every getter and setter use the client without further
            // checks.
            if (searchClient == null)
                throw new ArgumentNullException("searchClient");
            m_searchClient = searchClient;
        }

        #region IPropertyProvider members
        public List<string> GetPropertyKeys()
        {
            if (m_propertyKeys == null)
            {
                m_propertyKeys = new List<string>();
                m_propertyKeys.Add("IdxEnabled");
                m_propertyKeys.Add("IdxAuto");
                m_propertyKeys.Add("IdxColor");
            }
            return m_propertyKeys;
        }

        /// <summary>
        /// Fallback used by SetValue when Color.FromName throws for the IdxColor key.
        /// </summary>
        readonly Color DEFAULT_NON_INDEX_COLOR = Color.Red;

        public string GetValue(string key)
        {
            string ret = null;
            if (!string.IsNullOrEmpty(key))
            {
                switch (key)
                {
                    case "IdxEnabled":
                        // Yields "True" or "False", which bool.TryParse in SetValue reads back
                        // regardless of case.
                        ret = m_searchClient.Enabled.ToString();
                        break;                  
                    case "IdxColor":
                        ret = m_searchClient.NonIndexColor.Name;
                        break;                    
                }
            }
            return ret;
        }

        public void SetValue(string key, string value)
        {
            if (!string.IsNullOrEmpty(key))
            {
                bool parseboolValue;
                switch (key)
                {
                    case "IdxEnabled":
                        // A null or unparsable value turns indexing on instead of leaving the
                        // current setting unchanged.
                        if (bool.TryParse(value, out parseboolValue))
                            m_searchClient.Enabled = parseboolValue;
                        else
                            m_searchClient.Enabled = true;
                        break;                   
                    case "IdxColor":
                        try
                        {
                            m_searchClient.NonIndexColor = Color.FromName(value);
                        }
                        catch
                        {
                            m_searchClient.NonIndexColor = DEFAULT_NON_INDEX_COLOR;
                        }
                        break;
                }
            }
        }

        public bool IsPersistent(string key)
        {
            return true;
        }

        public void BeginInit()
        {
            
        }

        public void EndInit()
        {
            
        }
        #endregion

        #region IInitializable Members

        /// <summary>
        /// There are no child components to initialize; callers receive null, not an empty list.
        /// </summary>
        public List<IInitializable> GetIInitializableList()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Returns the name of this Component.
        /// </summary>
        public string Name
        {
            get { return "_Index"; }
        }
    }

}
