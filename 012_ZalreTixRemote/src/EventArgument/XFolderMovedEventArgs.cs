/*
 * Serializable event data for a folder move, carrying the peer and folder through the base class
 * plus the destination and child folders.
 */
using System;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.EventArgument {
    [Serializable]
    public class XFolderMovedEventArgs : XFolderEventArgs {
        private readonly XFolder child;
        private readonly XFolder destination;

        /// <summary>
        /// Destination comes before child in the parameter list, and both are stored unchecked, so
        /// a null stays null.
        /// </summary>
        public XFolderMovedEventArgs(XPeer peer, XFolder folder, XFolder destination, XFolder child) : base(peer, folder) {
            this.destination = destination;
            this.child = child;
        }

        public XFolder Child { get { return this.child; } }

        public XFolder Destination { get { return this.destination; } }
    }
}
