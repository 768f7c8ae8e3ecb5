/*
 * Serializable event data for a folder whose data changed, keeping the folder's previous name next
 * to the folder.
 */
using System;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.EventArgument {
    [Serializable]
    public class XFolderDataChangedArgs : XFolderEventArgs {
        private readonly String oldName;

        /// <summary>
        /// Passes null as the peer argument that the base constructor takes first.
        /// </summary>
        public XFolderDataChangedArgs(XFolder folder, String oldName) : base(null, folder) {
            this.oldName = oldName;
        }

        public String OldName { get { return this.oldName; } }
    }
}
