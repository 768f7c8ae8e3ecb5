/*
 * Groups the core services (group, search, folder, document, peer, virtual-space and object) as
 * settable properties, so a single object can carry them all to the server state context and the
 * remote facades that read them.
 */
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Serialization;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Global;
using ZalreTix.Remote.EndPoint;

using SEInterfaces;
using SEInterfaces.SearchEngine;

namespace ZalreTix.Server
{
    public interface ICoreServer
    {
        IGroupService GroupService { get; set; }
        /// <summary>
        /// XSearchClient reads this property in its constructor, so it must be assigned before that
        /// facade is created.
        /// </summary>
        ISESearchClient SearchClient { get; set; }
        IFolderService FolderService { get; set; }
        SEInterfaces.IDocumentService DocumentService { get; set; }
        IPeerService PeerService { get; set; }
        IVirtualSpaceService VirtualSpaceService { get; set; }
        IObjectService ObjectService { get; set; }
    }
}
