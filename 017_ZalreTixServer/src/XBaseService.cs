/*
 * Base for remotable services. It holds the state context, an object creator and an MD5 hash
 * algorithm. It exposes core server services through properties that first call Assert, so they
 * throw unless the context allows remote access. Its Load* helpers reject empty ids (except
 * LoadPeer) and either return null or throw when nothing is found. InitializeLifetimeService
 * returns null, so the remoting lease of each instance never expires.
 */
using System;
using ZalreTix.Server.State;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.FolderService;
using System.Security.Cryptography;
using SEInterfaces;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Global;
using ZalreTix.Remote.Server;

namespace ZalreTix.Server
{
    public class XBaseService : MarshalByRefObject
    {
        /// <summary>
        /// Set only by the public constructor; the protected parameterless constructor leaves all
        /// three fields null, and any service property would then fail inside Assert.
        /// </summary>
        private readonly IServerStateContext context;
        private readonly XObjectCreator objCreator;
        private readonly HashAlgorithm hashAlgorithm;

        protected XBaseService()
        {
        }

        protected HashAlgorithm HashAlgorithm
        {
            get { return hashAlgorithm; }
        }

        protected XObjectCreator ObjCreator
        {
            get { return objCreator; }
        }

        protected IServerStateContext Context
        {
            get { return context; }
        }

        public override object InitializeLifetimeService()
        {
            // A null lease gives the remote object an unlimited lifetime.
            return null;
        }

        #region Server context initialized services

        protected IObjectService ObjectService
        {
            get
            {
                // Each service property checks remote access on every call, not once, so a later
                // state change is honoured immediately.
                Assert();
                return Context.CoreServer.ObjectService;
            }
        }

        protected IFolderService FolderService
        {
            get
            {
                Assert();
                return Context.CoreServer.FolderService;
            }
        }

        protected IDocumentService DocumentService
        {
            get
            {
                Assert();
                return Context.CoreServer.DocumentService;
            }
        }

        protected IGroupService GroupService
        {
            get
            {
                Assert();
                return Context.CoreServer.GroupService;
            }
        }

        protected IPeerService PeerService
        {
            get
            {
                Assert();
                return Context.CoreServer.PeerService;
            }
        }

        protected IRelease LoadRelease(Guid releaseId, bool raiseError)
        {
            // An empty id is rejected with ArgumentNullException before any lookup.
            if (releaseId == Guid.Empty) throw new ArgumentNullException("releaseId");
            var doc = DocumentService.FindRelease(releaseId);
            // With raiseError false a missing release is returned as null.
            if (raiseError && doc == null)
                throw new NullReferenceException(string.Format("Folder '{0}' not found", releaseId));

            return doc;
        }

        protected IPeer LoadPeer(Guid pid, bool raiseErrorWhenNotFound)
        {
            // Unlike the other loaders, an empty id is not rejected here and is passed straight to
            // the lookup.
            var p = PeerService.LoadPeerById(pid);
            if (p == null && raiseErrorWhenNotFound)
                throw new NullReferenceException(string.Format("Peer {0} does not exists", pid));
            return p;
        }

        protected IGroup LoadGroup(Guid groupId, bool raiseErrorWhenNotFound)
        {
            if (groupId == Guid.Empty) throw new ArgumentNullException("groupId");
            var g = GroupService.LoadGroupById(groupId);
            if (raiseErrorWhenNotFound && g == null)
                throw new NullReferenceException(string.Format("Group '{0}' not found", groupId));

            return g;
        }

        protected IDocument LoadDocument(Guid documentId, bool raiseError)
        {
            if (documentId == Guid.Empty) throw new ArgumentNullException("documentId");
            var doc = DocumentService.LoadDocumentById(documentId);
            if (raiseError && doc == null)
                throw new NullReferenceException(string.Format("Folder '{0}' not found", documentId));

            return doc;
        }

        protected IFolder LoadFolder(Guid folderId, bool exceptionWhenNotFound)
        {
            if (folderId == Guid.Empty) throw new ArgumentNullException("folderId");
            var folder = FolderService.LoadFolderById(folderId);
            // Throws NullReferenceException only when asked to; otherwise null comes back for the
            // caller to check.
            if (folder == null && exceptionWhenNotFound)
                throw new NullReferenceException(string.Format("Folder '{0}' not found", folderId));
            return folder;
        }

        #endregion Server context initialized services

        public XBaseService(IServerStateContext context)
        {
            objCreator = new XObjectCreator();
            this.context = context;
            // Each service object gets its own MD5 instance through the named-algorithm factory.
            hashAlgorithm = HashAlgorithm.Create("MD5");
        }

        protected void Assert()
        {
            // Throws RemoteAccessNoReady whenever the context reports remote access disabled.
            if (!context.RemoteAccessEnabled) throw new RemoteAccessNoReady();
        }
    }
}
