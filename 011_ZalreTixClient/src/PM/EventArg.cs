/*
 * Event argument types carry the payloads of PM notifications: a parent folder with its child
 * document, a release, a group member, or a message. Each stores its constructor values in
 * readonly fields and exposes them through get-only properties, so handlers can't replace the
 * payload after the event is raised.
 */
using System;

namespace ZalreTix.Client.PM
{
    public class PMDocumentArgs : EventArgs
    {
        private readonly PMFolder parentFolder;
        private readonly PMDocument child;

        /// <summary>
        /// Either argument may be null; it is stored as given without checks.
        /// </summary>
        public PMDocumentArgs(PMFolder parentFolder, PMDocument child)
        {
            this.parentFolder = parentFolder;
            this.child = child;
        }

        public PMFolder ParentFolder
        {
            get { return parentFolder; }
        }

        public PMDocument Child
        {
            get { return child; }
        }
    }

    public class PMReleaseArgs : EventArgs 
    {
        private readonly PMRelease release;

        public PMRelease Release
        {
            get { return release; }
        }

        public PMReleaseArgs(PMRelease release)
        {
            this.release = release;
        }
    }

    public class PMMemberArgs : PMPeerArgs
    {
        private readonly PMGroup group;

        public PMGroup Group
        {
            get { return group; }
        }
        /// <summary>
        /// The peer and style are forwarded unchanged to the PMPeerArgs base; only the group is
        /// kept here.
        /// </summary>
        public PMMemberArgs(IPMPeer peer, PMGroup group, PMAddItemStyle style)
            : base(peer, style)
        {
            this.group = group;
        }
    }

    public class PMMessageArgs : EventArgs
    {
        private readonly PMMessage message;

        public PMMessageArgs(PMMessage message)
        {
            this.message = message;
        }

        public PMMessage Message
        {
            get { return message; }
        }
    }
}
