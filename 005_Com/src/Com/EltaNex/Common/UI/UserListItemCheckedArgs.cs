/*
 * Carries event data for a check-state change on the item at an index. It holds the new WinForms
 * CheckState, optional tooltip text, a read-only flag and an IFSChangable object. Every field is
 * readonly and set once in the constructor.
 */
using System;
using Com.EltaNex.Common.CalneDex;

namespace Com.EltaNex.Common.UI
{
    public class UserListItemCheckedArgs : EventArgs {
        private readonly System.Windows.Forms.CheckState newValue;
        private readonly int index;

        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }
        }

        public IFSChangable FSObject
        {
            get
            {
                return this.fsObject;
            }
        }

        public string ToolTipText
        {
            get
            {
                return this.toolTipText;
            }
        }

        private readonly string toolTipText;
        private readonly bool isReadOnly;
        private readonly IFSChangable fsObject;

        /// <summary>
        /// Forwards to the full constructor with an empty tooltip, a false read-only flag and a
        /// null FSObject, so handlers must allow for a null FSObject.
        /// </summary>
        public UserListItemCheckedArgs(System.Windows.Forms.CheckState newValue, int index)
            : this(newValue, index, string.Empty, false, null)
        {
        }
        /// <summary>
        /// No argument is checked; a null toolTipText or fsObject is stored as given.
        /// </summary>
        public UserListItemCheckedArgs(System.Windows.Forms.CheckState newValue, int index, string toolTipText, bool isReadonly, IFSChangable fsObject) {
            this.newValue = newValue;
            this.index = index;
            this.toolTipText = toolTipText;
            this.isReadOnly = isReadonly;
            this.fsObject = fsObject;
        }

        public System.Windows.Forms.CheckState NewValue {
            get {
                return newValue;
            }
        }

        public int Index {
            get {
                return index;
            }
        }
    }
}
