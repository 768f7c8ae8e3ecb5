using System;
using System.Collections;
using System.Collections.Generic;

using SEInterfaces;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    /// <summary>
    /// Singleton that relays document operations to remote clients (the Explorer extension of the
    /// in-process generation), converting every domain object to its remote form; Document and
    /// Release send their changes to the registered listeners through it.
    /// </summary>
    public class RemoteDocumentService : RemoteService, IRemoteDocumentService
    {
        /// <summary>
        /// Built when the type is first used, so DocumentServiceSingleton must be ready by then.
        /// </summary>
        private static readonly IRemoteDocumentService remote_document_service = new RemoteDocumentService();
        private readonly IDocumentService m_document_service;

        public static IRemoteDocumentService Get()
        {
            return remote_document_service;
        }

        private RemoteDocumentService()
        {
            m_document_service = DocumentServiceSingleton.Get();
        }

        /// <summary>
        /// The listeners' side of the events: the broadcaster this process registers.
        /// </summary>
        public event RemoteFSEventHandle RemoteFSEvent
        {
            // Handlers are added to the static RemoteEventBroadCaster, not to this instance.
            add { RemoteEventBroadCaster.RemoteFSEvent += value; }
            remove { RemoteEventBroadCaster.RemoteFSEvent -= value; }
        }

        /// <summary>
        /// The deleted objects under a folder (or a group's root folder); type is an SEObjectTypes
        /// value (Folder or Document) or any other value for both.
        /// </summary>
        public IList<IRemoteFSObject> FindRecycleData(Guid parentObject, int type)
        {
            List<IRemoteFSObject> l = new List<IRemoteFSObject>();
            IFolder f = FolderServiceSingleton.Get().LoadFolderById(parentObject);
            // An unknown folder gives an empty list, not an error.
            if (f == null)
                return l;
            foreach (IFSObject o in f.DeletedObject)
            {
                // Deleted objects that are neither folders nor documents are skipped whatever the
                // type.
                if (o is IFolder && type != (int)SEObjectTypes.Document)
                    l.Add(RemoteConverter.ToRemoteFolder((IFolder)o));
                else if (o is IDocument && type != (int)SEObjectTypes.Folder)
                    l.Add(RemoteConverter.ToRemoteDocument((IDocument)o));
            }
            return l;
        }

        public IList<IRemoteDocument> FindCheckedOutDoc(Guid parentId)
        {
            List<IDocument> l = new List<IDocument>();
            m_document_service.FindCheckedOutDoc(l, parentId);
            return RemoteConverter.ToRemoteDocument(l);
        }

        public void ValidateRelease(Guid releaseId)
        {
            IRelease r = m_document_service.FindRelease(releaseId);
            // A missing release is not answered with a default as in GetReleaseOverlay; it goes
            // through Assert.IsValid.
            Assert.IsValid(r);
            r.Validate();
        }

        public OverlayReleaseType GetReleaseOverlay(Guid releaseId, out string toolTips)
        {
            toolTips = null;
            IRelease r = m_document_service.FindRelease(releaseId);
            // A missing release gives None with a null tooltip.
            return r == null ? OverlayReleaseType.None : r.GetReleaseOverlay(out toolTips);
        }

        public OverlayDocumentType GetDocumentOverlay(Guid documentId, out string toolTips)
        {
            IDocument d = m_document_service.LoadDocumentById(documentId);
            Assert.IsValid(d);
            return d.GetDocumentOverlay(out toolTips);
        }

        public IList<IRemoteRelease> GetReleases(Guid documentId)
        {
            List<IRemoteRelease> l = new List<IRemoteRelease>();
            IDocument d = m_document_service.LoadDocumentById(documentId);
            // An unknown document gives an empty list.
            if (d != null)
                foreach (IRelease r in d.ReleaseHistory)
                    l.Add(RemoteConverter.ToRemoteRelease(r));
            return l;
        }

        public IRemoteDocument LoadDocumentById(Guid did)
        {
            return RemoteConverter.ToRemoteDocument(m_document_service.LoadDocumentById(did));
        }

        public IRemoteRelease LoadReleaseById(Guid rid)
        {
            return RemoteConverter.ToRemoteRelease(m_document_service.FindRelease(rid));
        }

        public void SaveOnFS(Guid did)
        {
            m_document_service.SaveDocument(did);
        }

        public IRemoteDocument MoveDocument(Guid documentId, Guid toFolderId)
        {
            IDocument d = m_document_service.LoadDocumentById(documentId);
            IFolder to = FolderServiceSingleton.Get().LoadFolderById(toFolderId);
            Assert.IsValid(d);
            Assert.IsValid(to);
            ((Document)d).MoveTo(to);
            return RemoteConverter.ToRemoteDocument(d);
        }

        public void UndoCheckOut(Guid documentId)
        {
            IDocument d = m_document_service.LoadDocumentById(documentId);
            Assert.IsValid(d);
            d.UndoCheckOut();
        }

        public int GetRecursiveDocumentsCount(Guid folderId)
        {
            return Folder.m_manager.GetRecursiveDocumentsCount(folderId);
        }

        public int GetAllGroupsDocumentsCount(Guid peerId)
        {
            int n = 0;
            IPeer peer = PeerServiceSingleton.Get().LoadPeerById(peerId);
            if (peer != null)
            {
                List<IGroup> list = new List<IGroup>();
                GroupServiceSingleton.Get().GetGroupsOfPeer(list, peer);
                foreach (IGroup g in list)
                    n += GetRecursiveDocumentsCount(g.Id);
            }
            // An unknown peer gives 0.
            return n;
        }

        public bool IsInSEFolder(Guid did)
        {
            IDocument d = m_document_service.LoadDocumentById(did);
            return d != null && d.IsInSEFolder();
        }

        public List<CheckOut> GetCheckOuts(Guid did)
        {
            IDocument d = m_document_service.LoadDocumentById(did);
            // A missing document gives a new empty list.
            return d == null ? new List<CheckOut>() : d.CheckOuts;
        }
    }
}
