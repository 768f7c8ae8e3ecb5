/*
 * Describes one menu entry: a name, a text key, an image key and a verb, plus an Enabled flag that
 * starts true. Only Enabled can change after construction. Find looks up an entry by verb in a
 * list of entries.
 */
using System.Collections.Generic;
using System.Linq;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.PM
{
    public class PMMenu
    {
        private readonly string name;

        private readonly string imageKey;

        private readonly PMMenuVerb verb;

        private readonly string text;

        /// <summary>
        /// Returns null both for a null list and when no entry has the verb. If several entries
        /// share a verb, the first in list order wins.
        /// </summary>
        public static PMMenu Find(IList<PMMenu> menus, PMMenuVerb verb)
        {
            if (menus != null)
                return menus.FirstOrDefault(menu => menu.Verb == verb);

            return null;
        }

        public string Name
        {
            get { return name; }
        }

        public string Text
        {
            get { return text; }
        }

        public string ImageKey
        {
            get { return imageKey; }
        }

        public override string ToString()
        {
            // Text goes through LocalizedString.Get here, so Text is used as a localization key.
            return string.Format(
               "T='{0}', Verb='{1}', Activate={2}",
               LocalizedString.Get(Text),
               Verb,
               Enabled
               );
        }

        public PMMenu(string name, string text, string imageKey, PMMenuVerb verb)
        {
            this.text = text;
            this.name = name;
            this.imageKey = imageKey;
            this.verb = verb;
            Enabled = true;
        }

        /// <summary>
        /// Leaves ImageKey as an empty string.
        /// </summary>
        public PMMenu(string name, string text, PMMenuVerb verb)
            : this(name, text, string.Empty, verb)
        {
        }

        /// <summary>
        /// Reuses the name for all three strings. For example, PMMenu("x", v) has Text "x" and
        /// ImageKey "x".
        /// </summary>
        public PMMenu(string name, PMMenuVerb verb)
            : this(name, name, name, verb)
        {
        }

        public PMMenuVerb Verb
        {
            get { return verb; }
        }

        private bool enabled;

        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }
    }
}
