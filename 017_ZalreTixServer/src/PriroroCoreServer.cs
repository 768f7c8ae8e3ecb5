/*
 * Holds one reference to each service the server uses: documents, folders, groups, peers, virtual
 * space, objects and the search client, each set and read through a public property. Nothing is
 * created here, so each property returns null until a caller assigns it. Reset clears only the
 * document, folder and group services; the peer, virtual space, object and search client
 * references keep their values.
 */
using SEInterfaces;
using SEInterfaces.SearchEngine;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;

namespace ZalreTix.Server
{
    /// <summary>
    /// Holds the services used by the server.
    /// </summary>
    public class PriroroCoreServer : ICoreServer
    {
        /// <summary>
        /// Every field starts null and changes only through its property setter or Reset.
        /// </summary>
        IDocumentService m_ds = null;
        IFolderService m_fs = null;
        IGroupService m_gs = null;
        IPeerService m_ps = null;
        IVirtualSpaceService m_vss = null;
        IObjectService m_os = null;
        ISESearchClient m_search_client = null;

        /// <summary>
        /// Internal, so only code in this assembly can create an instance.
        /// </summary>
        internal PriroroCoreServer()
        {
        }

        public void Reset()
        {
            m_ds = null;
            m_fs = null;
            m_gs = null;
        }

        public IGroupService GroupService
        {
            get { return m_gs; }
            set { m_gs = value; }
        }

        public ISESearchClient SearchClient
        {
            get { return m_search_client; }
            set { m_search_client = value; }
        }

        public IFolderService FolderService
        {
            get { return m_fs; }
            set { m_fs = value; }
        }

        public IDocumentService DocumentService
        {
            get { return m_ds; }
            set { m_ds = value; }
        }

        public IPeerService PeerService
        {
            get { return m_ps; }
            set { m_ps = value; }
        }

        public IVirtualSpaceService VirtualSpaceService
        {
            get { return m_vss; }
            set { m_vss = value; }
        }

        public IObjectService ObjectService
        {
            get { return m_os; }
            set { m_os = value; }
        }
    }
}
