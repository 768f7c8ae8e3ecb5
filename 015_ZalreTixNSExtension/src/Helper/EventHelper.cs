using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml;
using Com.EltaNex.Common.ToolBox;

using ZalreTix.Remote.Server;

namespace ZalreTix.NSExtension.Helper
{
    /// <summary>
    /// This class provides helper functions about the excluded events
    /// </summary>
    internal static class EventHelper
    {
        #region Attributes
        /// <summary>
        /// Returns the list of event that are excluded
        /// </summary>
        private static XmlDocument excludedEvents;
        #endregion

        #region Methods
        #region Public
        /// <summary>
        /// Check if the event is excluded
        /// </summary>
        /// <param name="eventName">Event to check</param>
        /// <returns>True if the event is excluded</returns>
        public static bool IsExcluded(EventType eventName)
        {
            // The first call loads the embedded XML document. Later calls reuse the cached copy.
            XmlDocument doc         = ExcludedEvents;
            // The XPath matches the enum member's name, so entries in the XML must spell the
            // member exactly, including case.
            XmlNodeList list        = doc.SelectNodes(string.Format("/events/event[@name='{0}']", eventName));
            
            // If none has been seleted or is in the list : exclude it.
            return (list == null) || (list.Count > 0);
        }

        /// <summary>
        /// Returns the list of EventType excluded by loading them from the resource file
        /// </summary>
        public static IEnumerable<EventType> ExcludedEventsType
        {
            get
            {
                // The sequence is lazy. Each enumeration runs the query again against the cached
                // document.
                XmlNodeList nodeList    = ExcludedEvents.SelectNodes("/events/event");

                foreach (XmlNode node in nodeList)
                {
                    // A node without a name attribute makes this line throw.
                    String eventName    = node.Attributes["name"].Value;
                    // Enum.Parse throws when the name is not an EventType member, which ends the
                    // enumeration partway through.
                    EventType type      = (EventType)Enum.Parse(typeof(EventType), eventName);
                    
                    yield return type;
                }
            }
        }
        #endregion
        #region Private
        /// <summary>
        /// Get the list of excluded event from the resource file.
        /// </summary>
        private static XmlDocument ExcludedEvents
        {
            get
            {
                // Loaded once and then kept for the process. Later edits to the resource have no
                // effect until the assembly is reloaded.
                if (excludedEvents == null)
                {
                    // The lock serialises loading. A thread that passed the null check before
                    // another thread finished loading still reloads the document.
                    lock (typeof(MenuHelper))
                    {                    
                        using (Stream stream = AssemblyHelper.GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), "excludedEvents.xml"))
                        {
                            excludedEvents = new XmlDocument();
                            excludedEvents.Load(stream);
                        }
                    }
                }
                return excludedEvents;
            }
        }
        #endregion
        #endregion
    }
}
