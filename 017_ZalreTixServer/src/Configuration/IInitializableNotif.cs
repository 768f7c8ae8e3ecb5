/*
 * Reads notification groups and their items from an XML resource embedded in the executing
 * assembly, and exposes them as string-valued configuration properties. Groups and items share one
 * name-keyed table, and each item keeps a reference to its group. Each group carries a bitmask in
 * which every item's position is a bit, and a set bit means the item is on by default. GetValue
 * and SetValue take either a plain entry name, which addresses its DEFAULT state, or a
 * "name/@attribute" key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Server.Configuration
{
    [Serializable]
    [ConfigTypeName("_IInitializableNotif")]
    class IInitializableNotif : MarshalByRefObject, IInitializable
    {
        public event EventHandler<PropertyChangeEventArgs> PropertyChanged;
        const string DEFAULT_ATTR = "DEFAULT";
        const string DEFAULT_FLAGS_ATTR = "DEFAULT_FLAGS";
        const string TRUE_VALUE = "1";
        const string FALSE_VALUE = "0";
        /// <summary>
        /// Holds both groups and items under their names, so a name must be unique across the whole
        /// file; Dictionary.Add throws on a duplicate while loading.
        /// </summary>
        readonly Dictionary<String, XNotification> propertyValues;
        /// <summary>
        /// Names in load order, with each group followed by its own items.
        /// </summary>
        readonly List<String> propertyKeys = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IInitializableNotif()
        {
            // Falls back to NotificationConfig.xml when no custom value is configured.
            string str = AppConfigManager.GetCustomValue("NotificationConfigFile");
            if (str == null) str = "NotificationConfig.xml";
            propertyKeys = new List<string>();
            propertyValues = new Dictionary<string, XNotification>();
            using (Stream inputStream = AssemblyHelper.GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), str))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(inputStream);
                Load(xml);
            }
        }

        private void Load(XmlNode document)
        {
            XmlNodeList groups = document.SelectNodes("/NotificationsConfiguration/NotificationGroup");
            foreach (XmlNode groupNode in groups)
            {
                XmlElement groupElem = groupNode as XmlElement;
                if (groupElem == null)
                    continue;

                XmlAttribute nameAttr = groupElem.Attributes["name"];
                XmlAttribute textAttr = groupElem.Attributes["text"];

                // A position of -1 and the true flag mark the entry as a group; a missing name or
                // text attribute fails here on .Value.
                XNotification group = new XNotification(nameAttr.Value, textAttr.Value, -1, true);
                propertyKeys.Add(group.Name);
                propertyValues.Add(group.Name, group);

                // Running bitmask of the items in this group that are on by default.
                int defaultFlags = 0;
                XmlNodeList datatypes = groupElem.SelectNodes("NotificationItem");
                foreach (XmlNode datatypeNode in datatypes)
                {
                    // Each item is linked to its group right after creation, so the group must
                    // exist first.
                    var datatype = CreateNotifWithNode(datatypeNode);
                    datatype.Group = group;

                    propertyKeys.Add(datatype.Name);
                    propertyValues.Add(datatype.Name, datatype);

                    // DEFAULT is looked up upper-cased because CreateNotifWithNode upper-cases
                    // every attribute name; an item without it counts as on, otherwise only
                    // exactly "1" does.
                    if (!datatype.Attributes.ContainsKey(DEFAULT_ATTR)
                        || datatype.Attributes[DEFAULT_ATTR] == TRUE_VALUE)
                    {
                        // For example, items at positions 0 and 2 marked on give 1 + 4 = 5.
                        defaultFlags += 1 << datatype.Position;
                    }
                }

                // DEFAULT_FLAGS keeps the mask as loaded so that SetValue can restore it, while
                // DEFAULT is the mask that later reads and writes use.
                group.Attributes.Add(DEFAULT_FLAGS_ATTR, defaultFlags.ToString());
                group.Attributes.Add(DEFAULT_ATTR, defaultFlags.ToString());
            }
        }

        private static XNotification CreateNotifWithNode(XmlNode node)
        {
            Assert.IsValid(node, "node");
            XmlAttribute name = node.Attributes["name"];
            XmlAttribute text = node.Attributes["text"];
            XmlAttribute position = node.Attributes["position"];
            XNotification notif =
                new XNotification(name.Value, text.Value, int.Parse(position.Value), false);
            foreach (XmlAttribute attr in node.Attributes)
            {
                // Copies every XML attribute, including name, text and position, under its
                // upper-cased name; two attributes that differ only in case make Add throw.
                notif.Attributes.Add(attr.Name.ToUpper(), attr.Value);
            }
            return notif;
        }

        /// <summary>
        /// Gets the name of this section.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return "Notification"; } }

        /// <summary>
        /// Returns the property keys list.
        /// </summary>
        /// <returns>The property keys list.</returns>
        public List<string> GetPropertyKeys()
        {
            return propertyKeys;
        }

        /// <summary>
        /// Gets the specified property value.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <returns>The property value.</returns>
        public string GetValue(string key)
        {
            // Throws on a null or an empty key.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException();

            XNotification notif;
            String attrName = DEFAULT_ATTR;
            // A direct hit means the caller wants that entry's DEFAULT value.
            if (!propertyValues.TryGetValue(key, out notif))
            {
                int indexOf;
                // Check if specifies a attribute.
                if ((indexOf = key.IndexOf("/@", 0)) != -1)
                {
                    notif = InternalValue(key.Substring(0, indexOf));
                    if (notif == null)
                        return null;
                    attrName = key.Substring(indexOf + 2).ToUpper();

                    // GROUP is answered only for items, with their group's name; asking a group
                    // for its group throws.
                    if (attrName == "GROUP")
                    {
                        if (notif.IsGroup == true)
                            throw new NotSupportedException();
                        else
                            return notif.Group.Name;
                    }
                    else if (attrName == "TEXT")
                    {
                        return notif.Text;
                    }
                    else if (notif.Attributes.ContainsKey(attrName))
                    {
                        return notif.Attributes[attrName];
                    }
                }
                // Reached for plain keys that match no entry and for attributes the entry lacks.
                return null;
            }
            else if (notif.IsGroup == false && attrName == DEFAULT_ATTR)
            {
                // An item's default state comes from its group's current mask, not from its own
                // attributes. With mask "5", position 2 gives 5 & 4 = 4, so "1", and position 1
                // gives 5 & 2 = 0, so "0".
                int defaultFlags;

                // An unparsable mask reads as off.
                if (!int.TryParse(notif.Group.Attributes[DEFAULT_ATTR], out defaultFlags))
                    return FALSE_VALUE;

                return (defaultFlags & (1 << notif.Position)) == 0 ? FALSE_VALUE : TRUE_VALUE;
            }
            else if (!notif.Attributes.ContainsKey(attrName))
            {
                // A group read by plain name ends up here or below and returns its mask string.
                return null;
            }
            else
            {
                return notif.Attributes[attrName];
            }
        }

        private XNotification InternalValue(string key)
        {
            // Returns null when the key is unknown, which lets callers treat a bad prefix before
            // "/@" as no value.
            XNotification notif;
            if (!propertyValues.TryGetValue(key, out notif))
                return null;

            return notif;
        }

        /// <summary>
        /// Sets the value of the specified property.
        /// </summary>
        /// <param name="key">The property.</param>
        /// <param name="value">The property value.</param>
        public void SetValue(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException();

            XNotification notif;
            String attrName = DEFAULT_ATTR;
            // Plain keys that match no entry are ignored without error.
            if (!propertyValues.TryGetValue(key, out notif))
            {
                int indexOf;
                // Check if specifies a attribute.
                if ((indexOf = key.IndexOf("/@", 0)) != -1)
                {
                    notif = InternalValue(key.Substring(0, indexOf));
                    if (notif == null)
                        return;
                    // The attribute name is kept as given here, not upper-cased.
                    attrName = key.Substring(indexOf + 2);
                }
                else
                    return;
            }

            // Setting a group's DEFAULT replaces its mask, and a null value restores the mask as
            // loaded.
            if (notif.IsGroup == true && attrName == DEFAULT_ATTR)
            {
                if (value == null)
                    notif.Attributes[DEFAULT_ATTR] = notif.Attributes[DEFAULT_FLAGS_ATTR];
                else
                    notif.Attributes[DEFAULT_ATTR] = value;
            }
            else if (!notif.Attributes.ContainsKey(attrName))
            {
                // When the attribute is absent, it is added unless this would store DEFAULT as
                // "1".
                if (attrName != DEFAULT_ATTR || value != TRUE_VALUE)
                    notif.Attributes.Add(attrName, value);
            }
            else if (string.IsNullOrEmpty(value)
                || (attrName == DEFAULT_ATTR && value == TRUE_VALUE))
                notif.Attributes.Remove(attrName);
            else
                notif.Attributes[attrName] = value;
        }

        /// <summary>
        /// Determines whether the specified key can be persisted after shutdown.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if this instance is persistent; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPersistent(string key)
        {
            XNotification notif;
            // Only group names are persistent; item names and "/@" keys give false, and a null key
            // makes the dictionary lookup throw.
            if (propertyValues.TryGetValue(key, out notif))
            {
                return notif.IsGroup;
            }

            return false;
        }

        /// <summary>
        /// Begins the init.
        /// </summary>
        public void BeginInit()
        {
        }

        /// <summary>
        /// Ends the init.
        /// </summary>
        public void EndInit()
        {
        }

        /// <summary>
        /// Returns the list of IInitializable instances embedded
        /// in a specified instance.
        /// </summary>
        /// <returns>The list of IInitializable.</returns>
        public List<IInitializable> GetIInitializableList()
        {
            // This section embeds no other sections, so each call returns a new empty list.
            return new List<IInitializable>();
        }
        /// <summary>
        /// Keeps the remoted instance alive for the lifetime of the application.
        /// </summary>
        /// <returns>Null, meaning an infinite lifetime.</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
