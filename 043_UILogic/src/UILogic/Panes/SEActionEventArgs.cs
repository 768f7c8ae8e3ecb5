using System;

namespace UILogic.Panes
{
    /// <summary>
    /// An action of a pane on an element (a group): the element, and whether it was removed.
    /// </summary>
    public class SEActionEventArgs : EventArgs
    {
        private readonly object element;
        private readonly bool removed;

        public SEActionEventArgs(object element, bool removed)
        {
            this.element = element;
            this.removed = removed;
        }

        public object Element
        {
            get { return this.element; }
        }

        public bool Removed
        {
            get { return this.removed; }
        }
    }
}
