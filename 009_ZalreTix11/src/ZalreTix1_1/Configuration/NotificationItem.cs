using System.Collections.Generic;

namespace ZalreTix1_1.Configuration
{
    public class NotificationItem
    {
        /// <summary>
        /// Collection of attributes associated with a message item
        /// </summary>
        private Dictionary<string, string> attributes;
        public Dictionary<string, string> Attributes
        {
            get { return attributes; }
            // Log reads from whatever dictionary is assigned here, so a replacement must not be
            // null.
            set { attributes = value; }
        }

        /// <summary>
        /// Name of the notification
        /// </summary>
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The notification text
        /// </summary>
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Determines if the notification should be logged to a file.
        /// </summary>
        public bool Log
        {
            get
            {
                // A missing LOG key means the item is logged. Otherwise only the exact string "1"
                // enables logging, so "0", "true", "yes" or an empty value all turn it off.
                if (!Attributes.ContainsKey("LOG")) return true;
                else if (Attributes["LOG"] == "1") return true;
                else return false;
            }
        }

        /// <summary>
        /// Position of the notification
        /// </summary>
        private int position;
        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Signifies whether this notification item is a group or not
        /// </summary>
        private bool isGroup;
        public bool IsGroup
        {
            get { return isGroup; }
            set { isGroup = value; }
        }

        /// <summary>
        /// NotificationItem constructor
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="text">Item text</param>
        /// <param name="position">Item position</param>
        /// <param name="isGroup">Does this item contain subitems or not</param>
        public NotificationItem(string name, string text, int position, bool isGroup)
        {
            this.name = name;
            this.text = text;
            this.isGroup = isGroup;
            this.position = position;
            // A new item starts with no attributes, so Log is true until a LOG attribute is added.
            Attributes = new Dictionary<string, string>();
        }

    }
}
