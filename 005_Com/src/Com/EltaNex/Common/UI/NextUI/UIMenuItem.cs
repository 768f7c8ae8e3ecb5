using System;
using System.Collections.Generic;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// A menu entry built by a node (context, background or dynamic menu): the root holds the
    /// entries in Items; each entry carries the verb the node executes when it is clicked.
    /// </summary>
    public class UIMenuItem
    {
        private readonly List<UIMenuItem> items = new List<UIMenuItem>();
        private string name;
        private string imageKey;
        private string text;
        private string id;
        private UIMenuItemVerb verb;
        private bool enabled = true;
        private bool visible = true;

        public UIMenuItem()
        { }

        public UIMenuItem(string name, string imageKey, string text, UIMenuItemVerb verb)
        {
            this.name = name;
            this.imageKey = imageKey;
            this.text = text;
            this.verb = verb;
        }

        /// <summary>
        /// Adds an entry named and labelled by text, without image.
        /// </summary>
        public UIMenuItem Add(string text, UIMenuItemVerb verb)
        {
            return this.Add(text, null, text, verb);
        }

        public UIMenuItem Add(string name, string imageKey, string text, UIMenuItemVerb verb)
        {
            UIMenuItem item = new UIMenuItem(name, imageKey, text, verb);
            this.items.Add(item);
            return item;
        }

        public IList<UIMenuItem> Items
        {
            get { return this.items; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string ImageKey
        {
            get { return this.imageKey; }
            set { this.imageKey = value; }
        }

        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// Command ids of the main menu this entry activates (';' separates several).
        /// </summary>
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public UIMenuItemVerb Verb
        {
            get { return this.verb; }
            set { this.verb = value; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        public bool Visible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }
    }

    /// <summary>
    /// Tag of a shown menu item: what to execute (Data, a verb) and on which nodes.
    /// </summary>
    public class UIMenuItemClickArgs : EventArgs
    {
        private readonly object data;
        private readonly IList<UIItemNode> itemNodes;

        public UIMenuItemClickArgs(object data, IList<UIItemNode> itemNodes)
        {
            this.data = data;
            this.itemNodes = itemNodes;
        }

        public object Data
        {
            get { return this.data; }
        }

        public IList<UIItemNode> ItemNodes
        {
            get { return this.itemNodes; }
        }
    }
}
