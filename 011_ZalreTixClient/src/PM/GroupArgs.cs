/*
 * Event data carrying a PMGroup and an optional PMAddItemStyle. Both are fixed at construction and
 * exposed read-only, and the one-argument constructor leaves the style null.
 */
using System;

namespace ZalreTix.Client.PM
{
    public class GroupArgs : EventArgs
    {
        readonly PMGroup group;
        readonly PMAddItemStyle style;
        public PMAddItemStyle Style
        {
            get { return style; }
        }

        public PMGroup Group
        {
            get { return group; }
        }

        public GroupArgs(PMGroup group)
            : this(group, null)
        {
        }

        public GroupArgs(PMGroup group, PMAddItemStyle style)
        {
            this.group = group;
            this.style = style;
        }
    }
}
