using System;
using System.Collections.Generic;

using SEInterfaces.Remotable;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    /// <summary>
    /// The serializable copies of the domain objects sent to remote listeners, each with the local
    /// peer's permission on it; null stays null.
    /// </summary>
    public static class RemoteConverter
    {
        public static RemoteGroup ToRemoteGroup(IGroup g)
        {
            // The permission is that of the local peer (Data.PeerId), looked up when the copy is
            // made.
            return g == null ? null : new RemoteGroup(g, PermissionManager.GetPermission(g, Data.PeerId));
        }

        public static RemoteFolder ToRemoteFolder(IFolder f)
        {
            return f == null ? null : new RemoteFolder(f, PermissionManager.GetPermission(f, Data.PeerId));
        }

        public static RemoteDocument ToRemoteDocument(IDocument d)
        {
            return d == null ? null : new RemoteDocument(d, PermissionManager.GetPermission(d, Data.PeerId));
        }

        /// <summary>
        /// A release carries its document's permission.
        /// </summary>
        public static RemoteRelease ToRemoteRelease(IRelease r)
        {
            return r == null ? null : new RemoteRelease(r, PermissionManager.GetPermission(r.Document, Data.PeerId));
        }

        public static RemotePeer ToRemotePeer(IPeer p)
        {
            // A peer copy carries no permission.
            return p == null ? null : new RemotePeer(p);
        }

        public static IList<IRemoteGroup> ToRemoteGroup(IEnumerable<IGroup> l)
        {
            // Order and length are kept: a null element stays a null entry. A null list throws
            // when enumerated.
            List<IRemoteGroup> r = new List<IRemoteGroup>();
            foreach (IGroup g in l)
                r.Add(ToRemoteGroup(g));
            return r;
        }

        public static IList<IRemoteFolder> ToRemoteFolder(IEnumerable<IFolder> l)
        {
            List<IRemoteFolder> r = new List<IRemoteFolder>();
            foreach (IFolder f in l)
                r.Add(ToRemoteFolder(f));
            return r;
        }

        public static IList<IRemoteDocument> ToRemoteDocument(IEnumerable<IDocument> l)
        {
            List<IRemoteDocument> r = new List<IRemoteDocument>();
            foreach (IDocument d in l)
                r.Add(ToRemoteDocument(d));
            return r;
        }

        public static IList<IRemotePeer> ToRemotePeer(IEnumerable<IPeer> l)
        {
            List<IRemotePeer> r = new List<IRemotePeer>();
            foreach (IPeer p in l)
                r.Add(ToRemotePeer(p));
            return r;
        }
    }
}
