using Com.EltaNex.Common.Configuration;
using System.Reflection;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Applications;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZalreTix1_1.Configuration
{
    /// <summary>
    /// Fournit un utilitaire proposant des méthodes liée à la configuration des notifications
    /// </summary>
    public class NotificationConfigHelper
    {
        /// <summary>
        /// Le membre contenant le singleton du helper
        /// </summary>
        private static NotificationConfigHelper notifHelper;
        /// <summary>
        /// Le document xml de configuration des notifications
        /// </summary>
        private readonly XmlDocument document;
        /// <summary>
        /// Indique si le helper est initialisé
        /// </summary>
        private static bool isInitialize = false;

        /// <summary>
        /// Lève une AssertException si le helper n'est pas initialisé
        /// </summary>
        private static void AssertState()
        {
            // Lookups on the instance require a loaded document; Get() does this on first use.
            Assert.True(isInitialize, "NotificationConfigHelper is not initilized");
        }

        /// <summary>
        /// Initialise le helper avec les valeurs par défaut
        /// </summary>
        public static void Initialize()
        {
            // A missing custom setting falls back to the embedded resource name.
            string paramValue = AppConfigManager.GetCustomValue("NotificationConfigFile");

            if (paramValue == null)
                paramValue = "NotificationConfig.xml";

            Initialize(paramValue);
        }
        /// <summary>
        /// Initialise le helper avec le document xml spécifié
        /// </summary>
        /// <param name="xmlPath"></param>        
        public static void Initialize(string xmlPath)
        {
            Assert.IsValid(xmlPath, "xmlPath");

            // The name refers to a resource embedded in this assembly, not a file on disk.
            using (Stream stream = AssemblyHelper.GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), xmlPath))
            {
                XmlDocument notifDocument = new XmlDocument();
                // No resolver, so external entities and DTDs referenced by the document are not
                // fetched.
                notifDocument.XmlResolver = null;
                notifDocument.Load(stream);
                notifHelper = new NotificationConfigHelper(notifDocument);
                isInitialize = true;
            }
        }
        /// <summary>
        /// Permet d'obtenir le singleton.
        /// Si le helper n'est pas initialisé, il est initialisé avec les valeurs par défaut
        /// </summary>
        /// <returns>Le singleton du helper</returns>
        public static NotificationConfigHelper Get()
        {
            // Lazy first load; not guarded against concurrent first calls.
            if (notifHelper == null)
                Initialize();
            return notifHelper;
        }

        /// <summary>
        /// Permet d'obtenir la notification associée au type passé en paramètre
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="initializable"></param>
        /// <returns></returns>
        public static NotificationItem GetNotificationItem(string _type, IInitializable initializable)
        {
            Assert.IsValid(_type);
            Assert.IsValid(initializable);

            // Before initialization every item is reported as unknown instead of asserting.
            if (!isInitialize)
                return null;

            return notifHelper.GetNotificationItemByName(_type);
        }
        public static bool CanGroup(string _type, IInitializable initializable)
        {
            Assert.IsValid(_type);
            Assert.IsValid(initializable);

            // Grouping is only enabled by GROUPING="1"; any other value or a missing attribute
            // means no grouping.
            if (!isInitialize)
                return false;

            bool canGroup = false;
            NotificationItem notifItem = notifHelper.GetNotificationItemByName(_type);
            if (notifItem != null)
            {
                if (notifItem.Attributes.ContainsKey("GROUPING"))
                {
                    if (notifItem.Attributes["GROUPING"] == "1")
                        canGroup = true;
                }
            }

            return canGroup;
        }
        /// <summary>
        /// Unlike the other checks, this does not validate the name.
        /// </summary>
        public static bool CanLog(string _type)
        {
            if (!isInitialize)
                return false;

            bool canLog = false;

            NotificationItem notifItem = notifHelper.GetNotificationItemByName(_type);
            if (notifItem != null)
                canLog = notifItem.Log;

            return canLog;
        }

        public static bool CanShow(string _type, IInitializable initializable)
        {
            Assert.IsValid(_type);
            Assert.IsValid(initializable);

            string message;
            // Uninitialized helper hides every notification and leaves a trace line.
            if (!isInitialize)
            {
                message = "  => not initialized!  ";
                Trace.WriteLine("\nNotif " + message.PadLeft(74, '>') + "\n");
                return false;
            }

            bool canShow = false;
            NotificationItem notifItem = notifHelper.GetNotificationItemByName(_type);
            if (notifItem != null)
            {
                // Looking up by item name falls through to the group that contains the item.
                NotificationItem notifGroupItem = notifHelper.GetNotifcationGroupByName(notifItem.Name);
                if (notifGroupItem != null)
                {
                    int nbr;
                    // A stored value that is not an integer shows the notification rather than
                    // hiding it.
                    if (!int.TryParse(initializable.GetValue(notifGroupItem.Name), out nbr))
                    {
                        message = " " + notifGroupItem.Name + "/" + _type + " => not managed!  ";
                        Trace.WriteLine("\nNotif " + message.PadLeft(74, '>') + "\n");
                        return true;
                    }
                    int bit = 1;
                    // Positions 0 and below both map to bit 1. Position 2 gives mask 4, so a
                    // stored 5 shows it and a stored 3 does not.
                    if (notifItem.Position >= 1) bit = (1 << notifItem.Position);
                    canShow = ((nbr & bit) == bit);                    
                }
            }
            return canShow;
        }
        

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        /// <param name="xmlNotifConfig"></param>
        private NotificationConfigHelper(XmlDocument xmlNotifConfig)
        {
            Assert.IsValid(xmlNotifConfig, "xmlNotifConfig");
            document = xmlNotifConfig;
        }

        public List<NotificationItem> GetNotificationGroups()
        {
            List<NotificationItem> notifGroups = new List<NotificationItem>();
            //On selectionne la liste des noeuds de type NotificationGroup
            XmlNodeList notifGroupNodes = document.SelectNodes("/NotificationsConfiguration/NotificationGroup");

            foreach (XmlNode node in notifGroupNodes)
            {
                // Comments and text nodes in the document are skipped.
                XmlElement elem = node as XmlElement;
                if (elem != null)
                {
                    NotificationItem item = CreateNotifWithNode(elem);
                    notifGroups.Add(item);
                }
            }
            return notifGroups;
        }
        public IList<NotificationItem> GetSubItems(string notifGroupName)
        {
            Assert.IsValid(notifGroupName);
            AssertState();

            List<NotificationItem> items = new List<NotificationItem>();
            // The name is inserted into the XPath unescaped; a name with an apostrophe makes the
            // expression invalid.
            string xpath = string.Format("/NotificationsConfiguration/NotificationGroup[@name = '{0}']/NotificationItem", notifGroupName);
            XmlNodeList itemsNode = document.SelectNodes(xpath);

            if (itemsNode != null && itemsNode.Count > 0)
            {
                foreach (XmlNode node in itemsNode)
                {
                    if (node is XmlElement)
                    {
                        items.Add(CreateNotifWithNode(node));
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Permet d'obtenir la notification à laquelle est associé le nom passé en paramètre
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public NotificationItem GetNotificationItemByName(string name)
        {
            Assert.IsValid(name, "name in GetNotificationItem");
            AssertState();

            string xpath = string.Format("/NotificationsConfiguration/NotificationGroup/NotificationItem[@name = '{0}']", name);
            XmlNode node = document.SelectSingleNode(xpath);

            NotificationItem item = null;
            if (node != null)
                item = CreateNotifWithNode(node);
            return item;
        }

        public NotificationItem GetNotifcationGroupByName(string name)
        {
            AssertState();
            Assert.IsValid(name, "name in GetNotifcationGroupByName");

            string xpath = string.Format("/NotificationsConfiguration/NotificationGroup[@name = '{0}']", name);
            // Fallback: a name that is not a group is treated as an item name, and its parent
            // group is returned.
            string xpath2 = string.Format("/NotificationsConfiguration/NotificationGroup[NotificationItem[@name = '{0}']]", name);
            XmlNode node = document.SelectSingleNode(xpath);
            if( node == null)
            {
                node = document.SelectSingleNode(xpath2);
            }

            NotificationItem item = null;
            if (node != null)
                item = CreateNotifWithNode(node);
            return item;
        }

        /// <summary>
        /// Construit l'arbre de notification
        /// </summary>
        /// <param name="treeView"></param>
        public void BuildNotificationTree(TreeView treeView)
        {
            Assert.IsValid(treeView, "treeView");

            treeView.CheckBoxes = true;
            // Rebuilds from scratch, so calling it twice does not duplicate nodes.
            treeView.Nodes.Clear();

            //Ajout du noeud General
            treeView.Nodes.Add(new ObjectTreeNode(Com.EltaNex.Common.Localization.LocalizedString.Get("Title.General")));

            //On récupère la liste des noeuds du xml
            XmlNodeList notifElements = document.DocumentElement.ChildNodes;
            //On construit à partir de la racine (qui est notre noeud "General")
            BuildNotificationTree(treeView.Nodes[0], notifElements);
        }

        /// <summary>
        /// Crée une notif avec un Noeud Xml
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static NotificationItem CreateNotifWithNode(XmlNode node)
        {
            Assert.IsValid(node, "node");
            XmlAttribute nameAttr = node.Attributes["name"];
            XmlAttribute textAttr = node.Attributes["text"];

            NotificationItem newItem;
            if (node.Name == "NotificationGroup")
            {
                // Groups have no position attribute; -1 marks them as not owning a bit.
                newItem = new NotificationItem(nameAttr.Value, textAttr.Value, -1, true);                
            }
            else
            {
                XmlAttribute positionAttr = node.Attributes["position"];
                // Items must have name, text and an integer position, or this throws.
                newItem = new NotificationItem(nameAttr.Value, textAttr.Value, int.Parse(positionAttr.Value), false);
            }            

            foreach (XmlAttribute attribute in node.Attributes)
            {
                // Keys are upper-cased so callers look up "DEFAULT" and "GROUPING" regardless of
                // XML case; duplicate names differing only in case would throw.
                newItem.Attributes.Add(attribute.Name.ToUpper(), attribute.Value);
            }
            return newItem;
        }

        /// <summary>
        /// Construit l'arbre à l'aide des noeuds xml passés en paramètres
        /// </summary>
        /// <param name="treeNode">Le noeud à partir duquel construire l'arbre</param>
        /// <param name="xmlNodes">La liste de noeuds à insérer</param>
        private static void BuildNotificationTree(TreeNode treeNode, XmlNodeList xmlNodes)
        {
            Assert.IsValid(treeNode, "treeNode");
            Assert.IsValid(xmlNodes, "xmlNodes");

            // Only reached when the list is empty, since the assert already rejects null.
            if (xmlNodes == null || xmlNodes.Count == 0)
                return;

            foreach (XmlNode node in xmlNodes)
            {
                if (!(node is XmlElement))
                    continue;

                NotificationItem newItem = CreateNotifWithNode(node);
                // The XML text attribute is a localization key, not the displayed text.
                ObjectTreeNode newNode = new ObjectTreeNode(Com.EltaNex.Common.Localization.LocalizedString.Get(newItem.Text));
                newNode.AssociatedObject = newItem;
                // Node name equals the item name so nodes can be found by key.
                newNode.Name = newItem.Name;

                treeNode.Nodes.Add(newNode);

                //On ajoute ses éventuels noeuds fils
                BuildNotificationTree(newNode, node.ChildNodes);
            }
        }

        public bool NotifEnabled
        {
            get
            {
                // Any stored value other than "hidden", including none, counts as enabled.
                return (HMIConfiguration.GetValue("show_notif") != "hidden");
            }
            set
            {
                HMIConfiguration.SetValue("show_notif", value ? "shown" : "hidden");
            }
        }
    }
}
