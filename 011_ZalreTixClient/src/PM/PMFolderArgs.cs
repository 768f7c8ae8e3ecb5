/*
 * Event data pairing a parent PMFolder with a child PMFolder and an optional PMAddItemStyle, all
 * fixed at construction.
 */
using System;

namespace ZalreTix.Client.PM
{
    public class PMFolderArgs : EventArgs
    {
        readonly PMFolder parentFolder;
        readonly PMFolder child;
        readonly PMAddItemStyle style;

        public PMAddItemStyle Style
        {
            get { return style; }
        }

        public PMFolder ParentFolder
        {
            get { return parentFolder; }
        }

        public PMFolderArgs(PMFolder parentFolder, PMFolder child)
        {
            this.parentFolder = parentFolder;
            this.child = child;

            // Null means no style was given.
            style = null;
        }

        public PMFolderArgs(PMFolder parentFolder, PMFolder child, PMAddItemStyle style)
            : this(parentFolder, child)
        {
            // This runs after the chained constructor has set style to null, so the value passed
            // in replaces it.
            this.style = style;
        }


        public PMFolder Child
        {
            get { return child; }
        }
    }
}
