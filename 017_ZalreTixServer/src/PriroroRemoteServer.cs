/*
 * Connects the core document, folder, group and peer services, the global peer monitor and the
 * search engine to remote clients. Each subscribed handler turns core objects into X-prefixed
 * transfer objects through one shared XObjectCreator, then hands them to the inherited
 * UpdateClients tagged with an EventType. Handlers are attached only when the assigned server
 * state context raises CreateEventHandlers, so Context must be set before that happens. The other
 * public members either pass straight through to Context or build service facades on first read
 * and cache them. Stop tears things down in a fixed order, telling clients first and calling
 * base.Stop last, and LoadProfileFromFile decrypts an exported peer profile whose sections are
 * each framed by a three-byte signature that checkSign tests.
 */
namespace ZalreTix.Server
{
    using Com.EltaNex.Common.DocumentService;
    using Com.EltaNex.Common.FolderService;
    using Com.EltaNex.Common.GroupService;
    using Com.EltaNex.Common.MessageProcessor;
    using Com.EltaNex.Common.PeerService;
    using Characteristics = SEInterfaces.PeerCharacteristic;
    using Com.EltaNex.Common.ToolBox;
    using ZalreTix.Admin;
    using ZalreTix.Common.Network;
    using ZalreTix.Remote;
    using ZalreTix.Remote.Dto;
    using ZalreTix.Remote.EventArgument;
    using ZalreTix.Remote.Plugin;
    using ZalreTix.Remote.Server;
    using ZalreTix.Remote.Server.TimeBomb;
    using ZalreTix.Server.State;
    using ZalreTix.Server.TimeBomb;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Every private handler below runs on whatever thread raises the source event, as C# events
    /// do. The only lock in the class is the one inside FireWallService.
    /// </summary>
    public class PriroroRemoteServer : RemoteServer
    {
        /// <summary>
        /// One converter is shared by all handlers, by LoadProfileFromFile and by the discovery
        /// helpers. It is created in the constructor, so it exists before Context is set.
        /// </summary>
        private readonly XObjectCreator xObjectCreator;
        private XAppConfigManager appConfigManager;
        /// <summary>
        /// Assigned only through the Context property, which also moves the event subscriptions
        /// from the old context to the new one. Handlers and facades read it through that property.
        /// </summary>
        private IServerStateContext context;
        private XData dataService;
        private XDocumentService documentService;
        private IXFileSystemManager fileSystemManager;
        private IXFileTransfertService fileTransfertService;
        /// <summary>
        /// Volatile to support the double-checked creation in FireWallService; the other cached
        /// facade fields are plain fields.
        /// </summary>
        private volatile IFireWallService fireWallService;
        private XFolderService folderService;
        private XGroupService groupService;
        private XLicenseService licenseService;
        private XInitializer initilizer;
        private XPeerService peerService;
        private XPermissionService permissionService;
        private XUpdateService updateService;
        private IXNetworkService xNetworkService;
        private IXPeerMonitor xpeerMonitor;
        private XSearchClient searchClient;
        private IXPathSelector pathSelector;
        private XMergeConfigManager configManager;
        private IXTimeBombManager timeBombManager;

        /// <summary>
        /// Context is still null at this point. Nothing that reads Context, including any facade
        /// property or Stop's cleanup, does useful work until the setter has run.
        /// </summary>
        internal PriroroRemoteServer()
        {
            this.xObjectCreator = new XObjectCreator();
        }

        /// <summary>
        /// On success only the release is converted, and it is wrapped in the same
        /// XReleaseChangedArgs used by DocumentService_ReleasedChanged, so clients tell the two
        /// apart by EventType alone. When e carries an error, nothing is sent.
        /// </summary>
        private void ds_DocumentValidationConflictsFound(Exception e, bool local, IDocument d, IRelease r, IList cl)
        {
            if (e == null)
            {
                XRelease rel = xObjectCreator.Create(r);
                XReleaseChangedArgs ar = new XReleaseChangedArgs(rel);
                UpdateClients(EventType.ValidationConflictsFound, ar);
            }
        }

        private void ds_DocumentUndeleted(Exception e, bool local, IGroup g, IDocument f, IPeer ac)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(f);
                // The folder comes from the document's own Folder property, not from the group g
                // that the event also supplies.
                XFolder folder = xObjectCreator.CreateFolder(f.Folder);
                XPeer peer = xObjectCreator.CreatePeer(ac);
                XDocumentEventArgs ar = new XDocumentEventArgs(folder, doc, peer, string.Empty);

                UpdateClients(EventType.DocumentUndeleted, ar);
            }
        }

        /// <summary>
        /// Both the old parent (from) and the new parent are sent, and the args constructor takes
        /// them old first. There is no e test here, so the move is forwarded whatever e holds.
        /// </summary>
        private void ds_DocumentMoved(Exception e, bool local, IGroup g, IFolder from, IFolder parent, IDocument child, IPeer ac)
        {
            XDocument doc = xObjectCreator.Create(child);
            XFolder newParent = xObjectCreator.CreateFolder(parent);
            XFolder oldParent = xObjectCreator.CreateFolder(from);
            // The acting peer is reloaded from the core peer service by its Id instead of using ac
            // as received, so the client gets the stored copy of that peer.
            XPeer peer = xObjectCreator.CreatePeer(Context.CoreServer.PeerService.LoadPeerById(ac.Id));
            XDocumentMovedEventArgs ar = new XDocumentMovedEventArgs(oldParent, newParent, doc, peer, string.Empty);

            UpdateClients(EventType.DocumentMoved, ar);
        }

        /// <summary>
        /// A destroyed document is sent with both folder and peer null. ds_DocumentDeleted below
        /// keeps the peer but also leaves the folder null.
        /// </summary>
        private void ds_DocumentDestroyed(Exception e, bool local, IGroup g, IDocument d, IPeer p)
        {
            XDocument doc = xObjectCreator.Create(d);
            XDocumentEventArgs ar = new XDocumentEventArgs(null, doc, null, string.Empty);

            UpdateClients(EventType.DocumentDestroyed, ar);
        }

        private void ds_DocumentDeleted(Exception e, bool local, IGroup g, IDocument d, IPeer p)
        {
            XDocument doc = xObjectCreator.Create(d);
            XPeer peer = xObjectCreator.CreatePeer(p);
            XDocumentEventArgs ar = new XDocumentEventArgs(null, doc, peer, string.Empty);

            UpdateClients(EventType.DocumentDeleted, ar);
        }

        /// <summary>
        /// oldName fills the fourth slot of XDocumentEventArgs. Every other document handler fills
        /// that slot with string.Empty, so only this event carries a previous name.
        /// </summary>
        private void ds_DocumentDataChanged(Exception e, bool local, IGroup g, IFolder f, IDocument d, string oldName)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(d);
                XFolder folder = xObjectCreator.CreateFolder(f);
                XDocumentEventArgs ar = new XDocumentEventArgs(folder, doc, null, oldName);

                UpdateClients(EventType.DocumentDataChanged, ar);
            }
        }

        /// <summary>
        /// Added content reuses EventType.DocumentDataChanged with a null folder and null peer, so
        /// clients receive it in the same shape as a data change that names no folder.
        /// </summary>
        private void DocumentService_DocumentContentAdded(Exception e, bool local, IDocument d)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(d);
                XDocumentEventArgs ar = new XDocumentEventArgs(null, doc, null, string.Empty);

                UpdateClients(EventType.DocumentDataChanged, ar);
            }
        }

        /// <summary>
        /// Plain EventHandler subscription: the args are down-cast with as, and any other EventArgs
        /// type is dropped without error. This is the third source feeding
        /// EventType.DocumentDataChanged.
        /// </summary>
        private void DocumentService_DocumentChanged(object sender, EventArgs e)
        {
            Com.EltaNex.Common.CalneDex.DocumentChangedArgs e2 = e as Com.EltaNex.Common.CalneDex.DocumentChangedArgs;
            if (e2 != null)
            {
                XDocument doc = xObjectCreator.Create(e2.Document);
                XFolder folder = xObjectCreator.CreateFolder(e2.Folder);
                XDocumentEventArgs ar = new XDocumentEventArgs(folder, doc, null, string.Empty);
                UpdateClients(EventType.DocumentDataChanged, ar);
            }
        }

        /// <summary>
        /// Same pattern as DocumentService_DocumentChanged: args that are not ReleaseChangedArgs
        /// are ignored, and the release inside is converted and sent as ReleaseChanged.
        /// </summary>
        private void DocumentService_ReleasedChanged(object sender, EventArgs e)
        {
            Com.EltaNex.Common.CalneDex.ReleaseChangedArgs e2 = e as Com.EltaNex.Common.CalneDex.ReleaseChangedArgs;
            if (e2 != null)
            {
                XRelease release = xObjectCreator.Create(e2.Release);
                XReleaseChangedArgs ar = new XReleaseChangedArgs(release);

                UpdateClients(EventType.ReleaseChanged, ar);
            }
        }

        /// <summary>
        /// Creation and modification share one EventType; the acting peer ac and the parent folder
        /// p are both sent with the document.
        /// </summary>
        private void ds_DocumentCreatedOrModified(Exception e, bool local, IGroup g, IFolder p, IPeer ac, IDocument d)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(d);
                XFolder parent = xObjectCreator.CreateFolder(p);
                XPeer peer = xObjectCreator.CreatePeer(ac);
                XDocumentEventArgs ar = new XDocumentEventArgs(parent, doc, peer, string.Empty);

                UpdateClients(EventType.DocumentCreatedOrModified, ar);
            }
        }

        private void ds_DocumentConflictsFound(Exception e, bool local, IDocument d, IRelease r, List<IRelease> cl)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(d);
                XRelease release = xObjectCreator.Create(r);
                // The cast to IList<IRelease> picks the list overload of Create, which turns each
                // conflicting release into an XRelease.
                IList<XRelease> list = xObjectCreator.Create((IList<IRelease>)cl);
                XDocumentConflictsFoundArgs ar = new XDocumentConflictsFoundArgs(doc, list, release);
                UpdateClients(EventType.DocumentConflictsFound, ar);
            }
        }

        private void DocumentService_ReleaseDeleted(Exception e, IRelease r)
        {
            if (e == null)
            {
                XRelease release = xObjectCreator.Create(r);
                XReleaseDeletedArgs ar = new XReleaseDeletedArgs(release);
                UpdateClients(EventType.ReleaseDeleted, ar);
            }
        }

        /// <summary>
        /// Check-out, check-in and cancelled check-out all use XDocumentCheckedInOutArgs. Here the
        /// memo fills the comment slot and the previous release id is Guid.Empty.
        /// </summary>
        private void ds_DocumentCheckedOut(Exception e, bool local, IGroup g, IDocument d, IPeer p, string memo, IRelease r)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(d);
                XRelease release = xObjectCreator.Create(r);
                XPeer peer = xObjectCreator.CreatePeer(p);
                XDocumentCheckedInOutArgs ar = new XDocumentCheckedInOutArgs(doc, peer, memo, Guid.Empty, release);
                UpdateClients(EventType.DocumentCheckedOut, ar);
            }
        }

        /// <summary>
        /// Of the three check-in/out handlers, only this one supplies a real previous release id,
        /// taken from prevReleaseId.
        /// </summary>
        private void ds_DocumentCheckedIn(Exception e, bool local, IDocument d, IPeer p, IRelease r, string comment, Guid prevReleaseId)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(d);
                XRelease release = xObjectCreator.Create(r);
                XPeer peer = xObjectCreator.CreatePeer(p);
                XDocumentCheckedInOutArgs ar = new XDocumentCheckedInOutArgs(doc, peer, comment, prevReleaseId, release);
                UpdateClients(EventType.DocumentCheckedIn, ar);
            }
        }

        /// <summary>
        /// A cancelled check-out sends an empty comment, Guid.Empty and a null release, so only the
        /// document and the peer carry information.
        /// </summary>
        private void ds_DocumentCheckOutCancelled(Exception e, bool local, IGroup g, IDocument d, IPeer p)
        {
            if (e == null)
            {
                XDocument doc = xObjectCreator.Create(d);
                XPeer peer = xObjectCreator.CreatePeer(p);
                XDocumentCheckedInOutArgs ar = new XDocumentCheckedInOutArgs(doc, peer, string.Empty, Guid.Empty, null);
                UpdateClients(EventType.DocumentCheckOutCancelled, ar);
            }
        }

        /// <summary>
        /// The folder handlers from here through fs_FolderDataChanged forward whatever e holds.
        /// Args order is acting peer, old parent, new parent, then the moved folder.
        /// </summary>
        private void fs_FolderFolderMoved(Exception e, bool local, IGroup g, IFolder from, IFolder to, IFolder child, IPeer ac)
        {
            XPeer from2 = xObjectCreator.CreatePeer(ac);
            XFolder from3 = xObjectCreator.CreateFolder(from);
            XFolder to2 = xObjectCreator.CreateFolder(to);
            XFolder child2 = xObjectCreator.CreateFolder(child);
            XFolderMovedEventArgs ar = new XFolderMovedEventArgs(from2, from3, to2, child2);
            UpdateClients(EventType.FolderMoved, ar);
        }

        /// <summary>
        /// Undelete, destroy and delete build identical XFolderEventArgs from the acting peer and
        /// the folder, and differ only in EventType.
        /// </summary>
        private void fs_FolderUndeleted(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            XPeer from = xObjectCreator.CreatePeer(ac);
            XFolder folder = xObjectCreator.CreateFolder(f);
            XFolderEventArgs ar = new XFolderEventArgs(from, folder);
            UpdateClients(EventType.FolderUndeleted, ar);
        }

        private void fs_FolderDestroyed(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            XPeer from = xObjectCreator.CreatePeer(ac);
            XFolder folder = xObjectCreator.CreateFolder(f);
            XFolderEventArgs ar = new XFolderEventArgs(from, folder);
            UpdateClients(EventType.FolderDestroyed, ar);
        }

        private void fs_FolderDeleted(Exception e, bool local, IGroup g, IFolder f, IPeer ac)
        {
            XPeer from = xObjectCreator.CreatePeer(ac);
            XFolder folder = xObjectCreator.CreateFolder(f);
            XFolderEventArgs ar = new XFolderEventArgs(from, folder);
            UpdateClients(EventType.FolderDeleted, ar);
        }

        /// <summary>
        /// The converted folder travels with its previous name in XFolderDataChangedArgs; no peer
        /// is included.
        /// </summary>
        private void fs_FolderDataChanged(Exception e, bool local, IGroup g, IFolder f, string oldName)
        {
            XFolder folder = xObjectCreator.CreateFolder(f);
            XFolderDataChangedArgs ar = new XFolderDataChangedArgs(folder, oldName);
            UpdateClients(EventType.FolderDataChanged, ar);
        }

        private void fs_FolderCreatedOrModified(Exception e, bool local, IGroup g, IFolder parent, IPeer ac, IFolder f)
        {
            // A folder with no parent whose Id equals the group's Id is not sent. For example,
            // parent null with f.Id equal to g.Id returns at once, while parent null with a
            // different Id goes on and passes null to CreateFolder for the parent. When parent is
            // non-null, the Id comparison is never evaluated.
            if (parent == null && f.Id == g.Id) return; // nothing to do

            XPeer peer = xObjectCreator.CreatePeer(ac);
            XFolder folder = xObjectCreator.CreateFolder(f);
            XFolder folderParent = xObjectCreator.CreateFolder(parent);
            XFolderCreateOrModifiedEventArgs ar = new XFolderCreateOrModifiedEventArgs(peer, folder, folderParent);
            UpdateClients(EventType.FolderCreatedOrModified, ar);
        }

        private void GroupService_GroupPeerJoined(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            // The joining peer p is sent with state Default, and m travels as the message text.
            XPeer peer = xObjectCreator.CreatePeer(p);
            XGroup group = xObjectCreator.CreateGroup(g);
            XGroupEventArgs ar = new XGroupEventArgs(group, peer, m, XGroupState.Default);
            UpdateClients(EventType.GroupPeerJoined, ar);
        }

        private void GroupService_GroupPeerJoinAsked(Exception e, bool local, Guid reqId, IGroup g, IPeer p, GroupAction a, string m)
        {
            XGroup group = xObjectCreator.CreateGroup(g);
            XPeer peer = xObjectCreator.CreatePeer(p);
            // The group action is converted separately, and reqId is passed unchanged as the last
            // constructor argument.
            XGroupAction order = xObjectCreator.Create(a);
            XGroupPeerJoinAsked ar = new XGroupPeerJoinAsked(group, peer, m, order, reqId);
            UpdateClients(EventType.GroupPeerJoinAsked, ar);
        }

        private void gs_GroupDelegationChanged(object sender, GroupDelegationEventArgs e)
        {
            // Unlike the typed delegates above, this handler receives no separate exception
            // parameter; e.ExceptionThrown is copied into the args, so failures reach clients too.
            Trace("|<| gs_GroupDelegationChanged.");

            Com.EltaNex.Common.CalneDex.IDelegation d = e.Delegation;
            // Without a delegation there is nothing to copy, so nothing is sent and nothing is
            // logged.
            if (d == null) return;

            XPeer peer = xObjectCreator.CreatePeer(e.Peer);
            // The delegation is copied field by field into a new XDelegation instead of going
            // through xObjectCreator.
            XDelegation del = new XDelegation(d.Id, d.GroupId, d.PeerId, d.Begin, d.End, d.Comment);
            UpdateClients(EventType.GroupDelegationChanged, new XDelegationChangedArgs(e.TypeOfChange, peer, del, e.ExceptionThrown));

            // Debug.WriteLine under the BROADCAST category; it is emitted only in builds with
            // DEBUG defined.
            Debug.WriteLine($"> RSRV: gs_GroupDelegationChanged received for peer {peer.Name} - {e.ExceptionThrown}", "BROADCAST");
        }

        private void GroupService_GroupDiscovered(Exception e, bool local, Guid sid, IList ml, Guid pid)
        {
            // The static helper turns the raw list ml into XGroup objects using the core group
            // service and the id pid. An empty result sends nothing, and sid and pid are forwarded
            // with a non-empty list.
            List<XGroup> list = XGroupService.CreateGroupDiscoverList(ml, Context.CoreServer.GroupService, this.xObjectCreator, pid);
            if (list.Count > 0)
            {
                GroupDiscoverEventArgs ar = new GroupDiscoverEventArgs(list, pid, sid);
                UpdateClients(EventType.GroupDiscovered, ar);
            }
        }

        private void gs_GroupConfMessageReceived(Exception e, bool local, IInstantMessage im)
        {
        }

        private void gs_GroupMessageReceived(Exception e, bool local, IInstantMessage im)
        {
            // The message fields are copied one by one. The GroupId argument is what separates
            // this from the peer message args.
            GroupMessageReceivedArgs ar = new GroupMessageReceivedArgs(im.Id, im.From, im.Content, im.DateReceive, im.GroupId);
            UpdateClients(EventType.GroupMessageReceived, ar);
        }

        private void gs_GroupWelcomePeer(Exception e, bool local, IGroup g, List<IPeer> l)
        {
        }

        /// <summary>
        /// Unrevoke and revoke build XGroupPeerRevokedArgs from the same four values; only the
        /// EventType differs.
        /// </summary>
        private void gs_GroupPeerUnrevoked(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            XPeer peer = xObjectCreator.CreatePeer(p);
            XPeer from = xObjectCreator.CreatePeer(ac);
            XGroup group = xObjectCreator.CreateGroup(g);
            XGroupPeerRevokedArgs ar = new XGroupPeerRevokedArgs(group, peer, from, m);
            UpdateClients(EventType.GroupPeerUnrevoked, ar);
        }

        /// <summary>
        /// The leaving peer is sent with state Default and the message m; no acting peer is given.
        /// </summary>
        private void gs_GroupPeerLeaved(Exception e, bool local, IGroup g, IPeer p, string m)
        {
            XGroup group = xObjectCreator.CreateGroup(g);
            XPeer peer = xObjectCreator.CreatePeer(p);
            XGroupEventArgs ar = new XGroupEventArgs(group, peer, m, XGroupState.Default);
            UpdateClients(EventType.GroupPeerLeaved, ar);
        }

        private void gs_GroupPeerRevoked(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            XPeer peer = xObjectCreator.CreatePeer(p);
            XPeer from = xObjectCreator.CreatePeer(ac);
            XGroup group = xObjectCreator.CreateGroup(g);
            XGroupPeerRevokedArgs ar = new XGroupPeerRevokedArgs(group, peer, from, m);
            UpdateClients(EventType.GroupPeerRevoked, ar);
        }

        private void gs_GroupDeleted(Exception e, bool local, IGroup g, IPeer ac)
        {
            // Errors end the handler before anything is converted.
            if (e != null) return;

            XGroup group = xObjectCreator.CreateGroup(g);
            XPeer peer = xObjectCreator.CreatePeer(ac);
            XGroupEventArgs ar = new XGroupEventArgs(group, peer, string.Empty, XGroupState.Default);
            UpdateClients(EventType.GroupDeleted, ar);
        }

        private void gs_GroupDataChanged(Exception e, bool local, IGroup g, string oldName)
        {
            if (e != null) return; // nothing to do with error

            // No acting peer is known for a data change, so from stays null and oldName takes the
            // message slot.
            XPeer from = null;
            XGroup group = xObjectCreator.CreateGroup(g);
            UpdateClients(EventType.GroupDataChanged, new XGroupEventArgs(group, from, oldName, XGroupState.Default));
        }

        /// <summary>
        /// The meaning of objState depends on state. For AddPending it is expected to be a Guid
        /// naming a peer, and for RemovePending an IPeer. For any other state, or an unexpected
        /// type, from stays null.
        /// </summary>
        private void gs_GroupStateChanged(Exception e, bool local, IGroup g, GroupState state, object objState)
        {
            if (e != null) return;

            XPeer from = null;
            XGroup xg = xObjectCreator.CreateGroup(g);
            // The new state is converted before the branch, so the args always carry it, whether
            // or not a peer is found.
            XGroupState s = xObjectCreator.Create(state);

            if (state == GroupState.AddPending)
            {
                // Example: AddPending with objState holding the Guid of a stored peer gives that
                // peer as from. A Guid that loads nothing, or an objState that is not a Guid,
                // leaves from null.
                if (objState is Guid)
                {
                    Guid id = (Guid)objState;
                    IPeer fr = Context.CoreServer.PeerService.LoadPeerById(id);
                    if (fr != null)
                        from = xObjectCreator.CreatePeer(fr);
                }
            }
            else if (state == GroupState.RemovePending)
            {
                // as yields null for anything that is not an IPeer, which leaves from unset.
                IPeer fr = objState as IPeer;
                if (fr != null)
                    from = xObjectCreator.CreatePeer(fr);
            }
            UpdateClients(EventType.GroupStateChanged, new XGroupEventArgs(xg, from, string.Empty, s));
        }

        private void ps_PeerAcceptationRequestMessage(object sender, PeerEventArgs e)
        {
            // The stored copy of the peer is preferred; the one carried by the event is used only
            // when the lookup returns null. The peer is sent with the flag false and the event's
            // Tag under PeerMessageChanged.
            IPeer p = Context.CoreServer.PeerService.LoadPeerById(e.Peer.Id);
            if (p == null) p = e.Peer;
            UpdateClients(EventType.PeerMessageChanged, new XPeerEventArgs(xObjectCreator.CreatePeer(p), false, e.Tag));
        }

        private void ps_PeerDeleted(Exception e, bool local, IPeer p, IPeer ac)
        {
            // Only the deleted peer is sent; the acting peer ac is not part of the args.
            XPeerEventArgs ar = new XPeerEventArgs(xObjectCreator.CreatePeer(p));
            UpdateClients(EventType.PeerDeleted, ar);
        }

        private void ps_PeerDataChanged(object sender, PeerEventArgs e)
        {
            XPeerEventArgs ar = new XPeerEventArgs(this.xObjectCreator.CreatePeer(e.Peer));
            UpdateClients(EventType.PeerDataChanged, ar);
        }

        private void PeerService_SEConfMessageReceived(object sender, Com.EltaNex.Common.CalneDex.SEConference.SEConfMessageArgs e)
        {
            // Conference members are flattened to their Ids, and the message content is sent as
            // its ToString() text with the sender's Id, the target peer and the conference id.
            List<Guid> l = new List<Guid>();
            foreach (IPeer p in e.Peers)
                l.Add(p.Id);

            XConfMessageArgs ar = new XConfMessageArgs(e.Message.FromPeer.Id, e.ToPeer, e.ConferenceId, l, e.Message.MessageContent.ToString());
            UpdateClients(EventType.PeerConfMessageReceived, ar);
        }

        private void PeerService_PeerCreatedOrModified(Exception e, bool creation, IPeer p)
        {
            // The creation flag is passed through, so EventType.PeerModified covers both new and
            // changed peers.
            XPeerEventArgs ar = new XPeerEventArgs(xObjectCreator.CreatePeer(p), creation);
            UpdateClients(EventType.PeerModified, ar);
        }

        private void ps_PeerAcceptationRequest(object sender, PeerEventArgs e)
        {
            // Bit test on the flags enum: the request is forwarded only when the ModifyHimself bit
            // is set, whatever other bits are present. Example: a peer with ModifyHimself plus
            // another flag passes, while one lacking ModifyHimself is dropped without any notice.
            if ((e.Peer.Characteristics & Characteristics.ModifyHimself) == Characteristics.ModifyHimself)
            {
                XPeerEventArgs ar = new XPeerEventArgs(xObjectCreator.CreatePeer(e.Peer));
                UpdateClients(EventType.PeerAcceptationRequest, ar);
            }
        }

        private void PeerService_PeerDiscovered(Exception e, bool local, Guid sid, IList ml, Guid pid)
        {
            // Mirrors GroupService_GroupDiscovered for peers; an empty converted list sends
            // nothing.
            List<XPeer> list = XPeerService.CreatePeerDiscoverList(ml, Context.CoreServer.PeerService, this.xObjectCreator, pid);
            if (list.Count > 0)
            {
                PeerDiscoveredEventArgs ar = new PeerDiscoveredEventArgs(list, pid, sid);
                UpdateClients(EventType.PeerDiscovered, ar);
            }
        }

        /// <summary>
        /// Sent messages reuse EventType.PeerMessageReceived and the same args type, so clients
        /// receive them in the same shape as incoming ones. A null message sends nothing.
        /// </summary>
        private void PeerService_PeerMessageSent(Exception e, bool local, IInstantMessage im)
        {
            if (im != null)
            {
                PeerMessageReceivedArgs ar = new PeerMessageReceivedArgs(im.Id, im.From, im.Content, im.DateReceive);
                UpdateClients(EventType.PeerMessageReceived, ar);
            }
        }

        private void ps_PeerMessageReceived(Exception e, bool local, IInstantMessage im)
        {
            PeerMessageReceivedArgs ar = new PeerMessageReceivedArgs(im.Id, im.From, im.Content, im.DateReceive);
            UpdateClients(EventType.PeerMessageReceived, ar);
        }

        /// <summary>
        /// SeObject may be a document, a release or neither. Only the matching X object is filled
        /// and the other stays null, so at most one of xdoc and xrel is set.
        /// </summary>
        private void Intance_IndexNotify(object sender, SEInterfaces.SearchEngine.IndexNotifyArgs e)
        {
            XDocument xdoc = null;
            if (e.SeObject is IDocument)
                xdoc = this.xObjectCreator.Create((IDocument)e.SeObject);
            XRelease xrel = null;
            if (e.SeObject is IRelease)
                xrel = this.xObjectCreator.Create((IRelease)e.SeObject);
            XIndexNotifyArgs ar = new XIndexNotifyArgs(e.ShowErrorForm, e.Message, xdoc, xrel);
            UpdateClients(EventType.IndexNotify, ar);
        }
        /// <summary>
        /// Runs when the context raises CreateEventHandlers. C# events keep every handler added, so
        /// if this ran a second time each notification would be sent twice.
        /// </summary>
        private void context_CreateEventHandlers(object sender, EventArgs e)
        {
            Com.EltaNex.Common.Global.PeerMonitor.PeerStateChanged += new EventHandler<Com.EltaNex.Common.Global.PeerStateEventArgs>(this.PeerMonitor_PeerStateChanged);
            Com.EltaNex.Common.Global.PeerMonitor.TriggeredPeerStateChanged += new EventHandler<Com.EltaNex.Common.Global.PeerStateEventArgs>(this.PeerMonitor_TriggeredPeerStateChanged);
            Com.EltaNex.Common.Global.PeerMonitor.ContactRequestAvailable += new EventHandler<Com.EltaNex.Common.Global.ContactRequestEventArgs>(this.PeerMonitor_ContactRequestAvailable);
            Com.EltaNex.Common.Global.PeerMonitor.LicenseRejected += new EventHandler<Com.EltaNex.Common.Global.LicenseRejectedArgs>(this.PeerMonitor_LicenseRejected);
            Com.EltaNex.Common.Global.PeerMonitor.Error += new EventHandler<Com.EltaNex.Common.Global.MonitorErrorArgs>(this.PeerMonitor_Error);
            Com.EltaNex.Common.Global.PeerMonitor.RelayStateChanged += new EventHandler<Com.EltaNex.Common.Global.RelayStateEventArgs>(this.PeerMonitor_RelayStateChanged);
            Com.EltaNex.Common.Global.PeerMonitor.ConnectivityChanged += new EventHandler<Com.EltaNex.Common.Global.ConnectivityEventArgs>(this.PeerMonitor_ConnectivityChanged);
            // Subscribes to property changes of the Network configuration section, which reach
            // clients as SettingsChanged.
            Com.EltaNex.Common.Configuration.IInitializable initializer = Com.EltaNex.Common.Configuration.Initializer.GetIInitializable("Network");
            initializer.PropertyChanged += new EventHandler<Com.EltaNex.Common.Configuration.PropertyChangeEventArgs>(this.NetworkInitializer_PropertyChanged);

            Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.PermissionChanged += new EventHandler<Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.PermissionChangedArgs>(this.PermissionManager_PermissionChanged);

            // group service
            Context.CoreServer.GroupService.GroupStateChanged += new GroupStateChangedHandler(this.gs_GroupStateChanged);
            Context.CoreServer.GroupService.GroupDataChanged += new GroupDataChangedHandler(this.gs_GroupDataChanged);
            Context.CoreServer.GroupService.GroupDeleted += new GroupDeletedHandler(this.gs_GroupDeleted);
            Context.CoreServer.GroupService.GroupPeerRevoked += new GroupPeerRevokedHandler(this.gs_GroupPeerRevoked);
            Context.CoreServer.GroupService.GroupPeerLeaved += new GroupPeerLeavedHandler(this.gs_GroupPeerLeaved);
            Context.CoreServer.GroupService.GroupPeerUnrevoked += new GroupPeerUnrevokedHandler(this.gs_GroupPeerUnrevoked);
            Context.CoreServer.GroupService.GroupWelcomePeer += new GroupWelcomePeerHandler(this.gs_GroupWelcomePeer);
            Context.CoreServer.GroupService.GroupMessageReceived += new GroupMessageReceivedHandler(this.gs_GroupMessageReceived);
            Context.CoreServer.GroupService.GroupConfMessageReceived += new ConfGroupMessageReceivedHandler(this.gs_GroupConfMessageReceived);
            Context.CoreServer.GroupService.GroupDelegationChanged += new EventHandler<GroupDelegationEventArgs>(this.gs_GroupDelegationChanged);
            Context.CoreServer.GroupService.GroupDiscovered += new GroupDiscoveredHandler(this.GroupService_GroupDiscovered);
            Context.CoreServer.GroupService.GroupPeerJoinAsked += new GroupPeerActionAskedHandler(this.GroupService_GroupPeerJoinAsked);
            Context.CoreServer.GroupService.GroupPeerJoined += new GroupPeerJoinedHandler(this.GroupService_GroupPeerJoined);

            Context.CoreServer.PeerService.PeerMessageReceived += new PeerMessageReceivedHandler(this.ps_PeerMessageReceived);
            Context.CoreServer.PeerService.PeerAcceptationRequest += new EventHandler<PeerEventArgs>(this.ps_PeerAcceptationRequest);
            Context.CoreServer.PeerService.PeerConfMessageReceived += new ConfMessageReceivedHandler(this.ps_PeerConfMessageReceived);
            Context.CoreServer.PeerService.SEConfMessageReceived += new EventHandler<Com.EltaNex.Common.CalneDex.SEConference.SEConfMessageArgs>(this.PeerService_SEConfMessageReceived);
            Context.CoreServer.PeerService.PeerCreatedOrModified += new PeerCreatedOrModifiedHandler(PeerService_PeerCreatedOrModified);
            Context.CoreServer.PeerService.PeerDataChanged += new EventHandler<PeerEventArgs>(this.ps_PeerDataChanged);
            Context.CoreServer.PeerService.PeerDeleted += new PeerDeletedHandler(this.ps_PeerDeleted);
            Context.CoreServer.PeerService.PeerAcceptationRequestMessage += new EventHandler<PeerEventArgs>(this.ps_PeerAcceptationRequestMessage);
            Context.CoreServer.PeerService.PeerMessageSent += new PeerMessageReceivedHandler(this.PeerService_PeerMessageSent);
            Context.CoreServer.PeerService.PeerDiscovered += new PeerDiscoveredHandler(this.PeerService_PeerDiscovered);

            Context.CoreServer.FolderService.FolderCreatedOrModified += new FolderCreatedOrModifiedHandler(fs_FolderCreatedOrModified);
            Context.CoreServer.FolderService.FolderDataChanged += new FolderDataChangedHandler(fs_FolderDataChanged);
            Context.CoreServer.FolderService.FolderDeleted += new FolderDeletedHandler(fs_FolderDeleted);
            Context.CoreServer.FolderService.FolderDestroyed += new FolderDeletedHandler(fs_FolderDestroyed);
            Context.CoreServer.FolderService.FolderUndeleted += new FolderUndeletedHandler(fs_FolderUndeleted);
            Context.CoreServer.FolderService.FolderFolderMoved += new FolderFolderMovedToHandler(fs_FolderFolderMoved);

            Context.CoreServer.DocumentService.DocumentCheckedIn += new SEInterfaces.DocumentCheckedInHandler(ds_DocumentCheckedIn);
            Context.CoreServer.DocumentService.DocumentCheckedOut += new SEInterfaces.DocumentCheckedOutHandler(ds_DocumentCheckedOut);
            Context.CoreServer.DocumentService.DocumentConflictsFound += new SEInterfaces.DocumentConflictsFoundHandler(ds_DocumentConflictsFound);
            Context.CoreServer.DocumentService.DocumentCreatedOrModified += new SEInterfaces.DocumentCreatedOrModifiedHandler(ds_DocumentCreatedOrModified);
            Context.CoreServer.DocumentService.DocumentDataChanged += new SEInterfaces.DocumentDataChangedHandler(ds_DocumentDataChanged);
            Context.CoreServer.DocumentService.DocumentDeleted += new SEInterfaces.DocumentDeletedHandler(ds_DocumentDeleted);
            Context.CoreServer.DocumentService.DocumentDestroyed += new SEInterfaces.DocumentDeletedHandler(ds_DocumentDestroyed);
            Context.CoreServer.DocumentService.DocumentMoved += new SEInterfaces.DocumentMovedToHandler(ds_DocumentMoved);
            Context.CoreServer.DocumentService.DocumentUndeleted += new SEInterfaces.DocumentUndeletedHandler(ds_DocumentUndeleted);
            Context.CoreServer.DocumentService.DocumentValidationConflictsFound += new SEInterfaces.DocumentValidationConflictsFoundHandler(ds_DocumentValidationConflictsFound);
            Context.CoreServer.DocumentService.DocumentCheckOutCancelled += new SEInterfaces.DocumentCheckOutCancelledHandler(ds_DocumentCheckOutCancelled);
            Context.CoreServer.DocumentService.DocumentChanged += new EventHandler(DocumentService_DocumentChanged);
            Context.CoreServer.DocumentService.ReleasedChanged += new EventHandler(DocumentService_ReleasedChanged);
            Context.CoreServer.DocumentService.ReleaseDeleted += new SEInterfaces.ReleaseDeletedHandler(DocumentService_ReleaseDeleted);
            Context.CoreServer.DocumentService.DocumentContentAdded += new SEInterfaces.DocumentContentAddedHandler(DocumentService_DocumentContentAdded);

            // File fragment progress from the virtual space service becomes ProgressChanged
            // notifications.
            Context.CoreServer.VirtualSpaceService.FileFragmentReceived += new Com.EltaNex.Common.FileTransfer.FileTransfertVariationHandler(VirtualSpaceService_FileFragmentReceived);
            Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.IndexNotify += new EventHandler<SEInterfaces.SearchEngine.IndexNotifyArgs>(Intance_IndexNotify);

            ((XUpdateService)UpdateService).Start();
        }

        /// <summary>
        /// Still subscribed in context_CreateEventHandlers; it writes a trace line and sends
        /// nothing.
        /// </summary>
        private void ps_PeerConfMessageReceived(Exception e, bool local, IInstantMessage im)
        {
            // not more used
            System.Diagnostics.Trace.WriteLine("(!)> Not more used ?");
        }

        /// <summary>
        /// Called for each received fragment, with pct as the progress value. The document is
        /// reloaded by id on every call before conversion.
        /// </summary>
        private void VirtualSpaceService_FileFragmentReceived(Guid documentId, Guid releaseId, int pct)
        {
            XDocument doc = xObjectCreator.Create(Context.CoreServer.DocumentService.LoadDocumentById(documentId));
            XProgressEventArgs ar = new XProgressEventArgs(releaseId, pct, doc);
            UpdateClients(EventType.ProgressChanged, ar);
        }

        private void PeerMonitor_TriggeredPeerStateChanged(object sender, Com.EltaNex.Common.Global.PeerStateEventArgs e)
        {
            // as Peer drops unknown Ids as well as peers that are not the concrete Peer class; the
            // rest are re-sent as PeerConnectivityChanged.
            Com.EltaNex.Common.PeerService.Peer p = Context.CoreServer.PeerService.LoadPeerById(e.PeerId) as Com.EltaNex.Common.PeerService.Peer;
            if (p == null) return;

            XPeerEventArgs ar = new XPeerEventArgs(xObjectCreator.CreatePeer(p));
            UpdateClients(EventType.PeerConnectivityChanged, ar);
        }

        private void PeerMonitor_PeerStateChanged(object sender, Com.EltaNex.Common.Global.PeerStateEventArgs e)
        {
            Com.EltaNex.Common.PeerService.Peer p = Context.CoreServer.PeerService.LoadPeerById(e.PeerId) as Com.EltaNex.Common.PeerService.Peer;
            if (p == null) return;

            // IsOnline is nullable, and a notice without a value sends nothing. With a value, it
            // is written onto the loaded peer object before conversion, so the client sees the new
            // status.
            if (e.IsOnline.HasValue)
            {
                p.IsOnline = e.IsOnline.Value;
                XPeerEventArgs ar = new XPeerEventArgs(xObjectCreator.CreatePeer(p));
                UpdateClients(EventType.PeerOnlineStatusChanged, ar);
            }
        }

        private void PeerMonitor_ContactRequestAvailable(object sender, Com.EltaNex.Common.Global.ContactRequestEventArgs e)
        {
            // Requests are handled one by one. An exception, including a failed cast of Properties
            // to Dictionary, is traced and the loop moves on to the next request.
            foreach (var cr in e.ContactRequests)
            {
                try
                {
                    Context.CoreServer.PeerService.ProcessAcceptationRequest(cr.PeerId, cr.ToPeerId, cr.Step, (Dictionary<string, object>)cr.Properties);
                }
                catch (Exception ex)
                {
                    Trace(ex.ToString());
                }
            }
        }

        private void PermissionManager_PermissionChanged(object sender, Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.PermissionChangedArgs e)
        {
        }

        private void PeerMonitor_ConnectivityChanged(object sender, Com.EltaNex.Common.Global.ConnectivityEventArgs e)
        {
            // The network type reported by the monitor is passed through unchanged.
            ConnectivityEventArgs ar = new ConnectivityEventArgs(e.NetworkType);

            UpdateClients(EventType.NetworkChanged, ar);

            Debug.WriteLine($"> RSRV: PeerMonitor_ConnectivityChanged received, NetworkType = {e.NetworkType}", "BROADCAST");
        }

        private void PeerMonitor_RelayStateChanged(object sender, Com.EltaNex.Common.Global.RelayStateEventArgs e)
        {
            // A relay state change is always reported as NetworkType.Relayed, with the monitor's
            // message.
            ConnectivityEventArgs ar = new ConnectivityEventArgs(Com.EltaNex.Common.Global.NetworkType.Relayed, e.Message);

            UpdateClients(EventType.NetworkChanged, ar);
        }

        private void PeerMonitor_Error(object sender, Com.EltaNex.Common.Global.MonitorErrorArgs e)
        {
            // Monitor errors are also reported as Relayed under NetworkChanged, and they carry the
            // exception as well as the message.
            ConnectivityEventArgs ar = new ConnectivityEventArgs(Com.EltaNex.Common.Global.NetworkType.Relayed, e.Message, e.Exception);

            UpdateClients(EventType.NetworkChanged, ar);
        }

        /// <summary>
        /// The monitor's own args object is forwarded, not a converted copy.
        /// </summary>
        private void PeerMonitor_LicenseRejected(object sender, Com.EltaNex.Common.Global.LicenseRejectedArgs e) => UpdateClients(EventType.PersonalLicenseExpired, e);

        /// <summary>
        /// No property details are passed; clients get EventArgs.Empty and learn only that a
        /// Network setting changed.
        /// </summary>
        private void NetworkInitializer_PropertyChanged(object sender, Com.EltaNex.Common.Configuration.PropertyChangeEventArgs e) => UpdateClients(EventType.SettingsChanged, EventArgs.Empty);

        /// <summary>
        /// Skips every cleanup step of Stop and goes straight to the base class.
        /// </summary>
        public void DirtyStop() => base.Stop();

        /// <summary>
        /// Each cleanup step has its own try with an empty catch, so one failing step does not
        /// block the later ones, and base.Stop runs at the end once the guard passes.
        /// </summary>
        public override void Stop()
        {
            // With no context or core server, Stop returns before base.Stop, so the base class is
            // not stopped either.
            if (context == null || context.CoreServer == null) return;

            //clear the online state for this station FROM STATION
            if (context.RemoteServer != null)
            {
                try
                {
                    // Clients are told first, while the server is still published and can reach
                    // them. Unpublishing and stopping the update service follow in the same try,
                    // so a failure in the notice skips both.
                    Context.RemoteServer.UpdateClients(EventType.ClientStopping, EventArgs.Empty);
                    context.EndPoint.UnPublish(context.RemoteServer); //can be stuck on Close (long lasting operations)
                    if (updateService != null) updateService.Stop();
                }
                catch
                {
                }
            }

            // The global database state is set to InvalidDatabase before plugins and services are
            // released.
            Com.EltaNex.Common.Global.Data.State = Com.EltaNex.Common.Global.Data.SEState.InvalidDatabase;

            // Plugins are unloaded before the core services below are touched.
            PluginsManager.UnloadAllPlugins();

            if (context.CoreServer != null)
            {
                if (context.CoreServer.PeerService != null)
                {
                    //INFO: Local DB peer is the only peer who can send this
                    //message to other peers because it's offline only because
                    //the service is down not because his database is locked.
                    //This is how the peer can be considered now as Online.
                    try
                    {
                        // The Id comes from the remote-side PeerService facade, while the lookup
                        // uses the core peer service.
                        Com.EltaNex.Common.PeerService.IPeer localP = context.CoreServer.PeerService.LoadPeerById(context.RemoteServer.PeerService.LocalDbPeerId);
                        if (localP != null)
                            localP.Offline();
                    }
                    catch
                    {
                    }
                }
                // The cast throws if the service does not implement IDisposable, and the empty
                // catch absorbs that.
                if (context.CoreServer.VirtualSpaceService != null)
                {
                    try
                    {
                        ((IDisposable)context.CoreServer.VirtualSpaceService).Dispose();
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                // The global peer monitor is stopped after the local peer has been marked offline.
                Com.EltaNex.Common.Global.PeerMonitor.Stop();
            }
            catch
            {
            }

            try
            {
                ((IDisposable)Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance).Dispose();
            }
            catch
            {
            }

            // The message processor singleton is closed last, just before base.Stop.
            try
            {
                // Close message processor
                MessageProcessorServiceSingleton.Get().Close();
            }
            catch
            {
            }

            base.Stop();
        }

        /// <summary>
        /// The setter expects a non-null value, because it subscribes to the new context right
        /// after assigning it.
        /// </summary>
        public IServerStateContext Context
        {
            get { return this.context; }
            set
            {
                // Handlers on the previous context are removed first. Removal with a fresh
                // delegate works because delegates to the same method and target compare equal, so
                // assigning the same context again leaves one subscription of each.
                if (this.context != null)
                {
                    this.context.CreateEventHandlers -= new EventHandler(this.context_CreateEventHandlers);
                    this.context.UserActionRequired -= new EventHandler<ZalreTix.Remote.UserActionRequiredArgs>(this.context_UserActionRequired);
                }
                this.context = value;
                this.context.UserActionRequired += new EventHandler<ZalreTix.Remote.UserActionRequiredArgs>(this.context_UserActionRequired);
                this.context.CreateEventHandlers += new EventHandler(this.context_CreateEventHandlers);
            }
        }

        #region SERVICES

        /// <summary>
        /// Double-checked lazy creation. The field is volatile so another thread never sees a
        /// half-published instance. The lock is on the type, so it is shared by every
        /// PriroroRemoteServer instance.
        /// </summary>
        public override IFireWallService FireWallService
        {
            get
            {
                if (this.fireWallService == null)
                {
                    lock (typeof(PriroroRemoteServer))
                    {
                        // The second null test inside the lock stops a thread that waited on the
                        // lock from replacing an instance that the first thread already created.
                        if (this.fireWallService == null)
                            this.fireWallService = new RemoteFireWallService();
                    }
                }
                return this.fireWallService;
            }
        }

        /// <summary>
        /// Each facade takes the Context current at its first read and is then cached. Assigning a
        /// new Context later does not rebuild it, and a read before Context is set passes null to
        /// the constructor.
        /// </summary>
        public override IXPeerService PeerService => this.peerService ?? (this.peerService = new XPeerService(Context));

        public override IXDocumentService DocumentService => this.documentService ?? (this.documentService = new XDocumentService(Context));

        public override IXSearchClient SearchClient => this.searchClient ?? (this.searchClient = new XSearchClient(Context));

        public override IXPathSelector PathSelecor => this.pathSelector ?? (this.pathSelector = new XPathSelector(Context));

        public override IXFolderService FolderService => this.folderService ?? (this.folderService = new XFolderService(Context));

        public override IXLicenseService LicenseService => this.licenseService ?? (this.licenseService = new XLicenseService(Context));

        public override IXGroupService GroupService => this.groupService ?? (this.groupService = new XGroupService(Context));

        /// <summary>
        /// Same lazy caching, written out with an if instead of ??.
        /// </summary>
        public override IXData DataService
        {
            get
            {
                if (this.dataService == null)
                    this.dataService = new XData(Context);
                return this.dataService;
            }
        }

        /// <summary>
        /// Also read by context_CreateEventHandlers, which starts the service, and by Stop, which
        /// stops it through the field.
        /// </summary>
        public override IXUpdateService UpdateService
        {
            get
            {
                if (this.updateService == null)
                    this.updateService = new XUpdateService(Context);
                return this.updateService;
            }
        }

        public override IXFileTransfertService FileTransfertService
        {
            get
            {
                if (this.fileTransfertService == null)
                    this.fileTransfertService = new XFileTransfertService(Context);
                return this.fileTransfertService;
            }
        }

        public override IXPermissionService PermissionService
        {
            get
            {
                if (this.permissionService == null)
                    this.permissionService = new XPermissionService(Context);
                return this.permissionService;
            }
        }

        /// <summary>
        /// AppConfigManager and Initializer are built without Context, so they do not depend on
        /// when the context is set.
        /// </summary>
        public override IXAppConfigManager AppConfigManager => this.appConfigManager ?? (this.appConfigManager = new XAppConfigManager());

        public override Com.EltaNex.Common.Global.IMergeConfigManager MergeConfigManager => this.configManager ?? (this.configManager = new XMergeConfigManager(Context));

        public override IXNetworkService XNetworkService => this.xNetworkService ?? (this.xNetworkService = new XNetworkService(Context));

        public override IXPeerMonitor XPeerMonitor => this.xpeerMonitor ?? (this.xpeerMonitor = new XPeerMonitor(Context));

        public override IXFileSystemManager FileSystemManager => this.fileSystemManager ?? (this.fileSystemManager = new XFileSystemManager(Context));

        public override IXInitializer Initializer => this.initilizer ?? (this.initilizer = new XInitializer());

        /// <summary>
        /// TimeBombPrivate is the implementation behind IXTimeBombManager, created lazily with the
        /// context like the other facades.
        /// </summary>
        public override IXTimeBombManager TimeBombManager
        {
            get
            {
                if (this.timeBombManager == null)
                {
                    this.timeBombManager = new TimeBombPrivate(Context);
                }
                return this.timeBombManager;
            }
        }

        #endregion

        /// <summary>
        /// The EventType comes from the args themselves, and the args are forwarded unchanged.
        /// </summary>
        private void context_UserActionRequired(object sender, ZalreTix.Remote.UserActionRequiredArgs e)
        {
            UpdateClients(e.UserAction, e);
        }

        /// <summary>
        /// Logs the registration and reports the client's Id and Name to the context.
        /// </summary>
        public override void OnClientRegistered(RemoteClientObserver client)
        {
            Trace($"|RSrv> client {client.Id}/{client.Name} registered");
            Context.UserConnect(client.Id, client.Name);

        }

        public override void ProposeStoragePassword(string password)
        {
            // This and the database and profile calls below pass their arguments to the context
            // unchanged.
            Context.ProposePassword(password);
        }

        public override void StartDatabase(string folderPath)
        {
            Context.StartDatabase(folderPath);
        }

        public override void RestoreProfile(XPeer peer, string sePath, string password)
        {
            Context.RestoreProfile(peer, sePath, password);
        }

        /// <summary>
        /// Creation is left to Context; this method returns string.Empty in every case.
        /// </summary>
        public override string CreateDatabase(string name, string email, string description, string dataPath, string password, bool registerWan, bool certify)
        {
            Context.CreateDatabase(name, email, description, dataPath, password, registerWan, certify);

            return string.Empty;
        }

        /// <summary>
        /// Read from the context on each access, not cached.
        /// </summary>
        public override string LicenseRejectedMessage => Context.LicenseRejectedMessage;

        public override void Continue()
        {
            Context.Continue();
        }

        /// <summary>
        /// Calls the static DbManager; no instance state is involved.
        /// </summary>
        public override void FreeResources()
        {
            Com.EltaNex.Common.Db.Access.DbManager.FreeResources();
        }

        /// <summary>
        /// Sections are read in order: the outer signature, a 16-byte salt, then AES data. That
        /// data decrypts to a signature, an Int32 byte length, UTF-16 properties, a signature, an
        /// Int32 length, the picture bytes, a signature, and finally the serialized peer. A missing
        /// signature or short salt throws InvalidOperationException with the key
        /// Error.invalid_profile_file.
        /// </summary>
        public override XPeer LoadProfileFromFile(string profilePath, string password)
        {
            // file is : SE| + salt (16 bytes) + encoded data
            IPeer p = null;
            using (FileStream s = new FileStream(profilePath, FileMode.Open))
            {
                // read file signature
                if (!checkSign(s)) throw new InvalidOperationException("Error.invalid_profile_file");

                // read Salt (fixed length 16char)
                byte[] salt = new byte[16];
                // Fewer than 16 bytes after the outer signature means a truncated file.
                if (s.Read(salt, 0, 16) != 16) throw new InvalidOperationException("Error.invalid_profile_file");

                using (MemoryStream mems = new MemoryStream())
                {
                    // The password and salt are given to AES.GetDecryptStream, and everything
                    // written to cs lands decrypted in mems.
                    using (CryptoStream cs = AES.GetDecryptStream(mems, password, salt))
                    {
                        // decrypt file
                        byte[] buff = new byte[8192];
                        int r;
                        // Copies the rest of the file through the decrypting stream in chunks of
                        // up to 8192 bytes; r is the count actually read.
                        while ((r = s.Read(buff, 0, buff.Length)) > 0)
                        {
                            cs.Write(buff, 0, r);
                        }
                        // FlushFinalBlock processes the last block, so mems then holds the whole
                        // plaintext. The Seek rewinds it so the signature and sections are read
                        // from the start.
                        cs.FlushFinalBlock();
                        mems.Seek(0, SeekOrigin.Begin);

                        // verify decrypted data signature
                        if (!checkSign(mems)) throw new InvalidOperationException("Error.invalid_profile_file");

                        // read both properties and picture byte[]
                        BinaryReader reader = new BinaryReader(mems);

                        // BinaryReader reads a little-endian Int32 byte count. Example: properties
                        // of 5 characters take 10 bytes in UTF-16, so the stored length is 10.
                        int length = reader.ReadInt32();
                        // An empty properties string is rejected on the next line, together with a
                        // missing signature.
                        string properties = Encoding.Unicode.GetString(reader.ReadBytes(length));

                        // verify properties signature
                        if (string.IsNullOrEmpty(properties) || !checkSign(reader.BaseStream)) throw new InvalidOperationException("Error.invalid_profile_file");

                        length = reader.ReadInt32();
                        byte[] picture = null;
                        // A length of zero or below leaves picture null, and the next signature
                        // follows directly.
                        if (length > 0)
                            picture = reader.ReadBytes(length);

                        // verify picture signature
                        if (!checkSign(reader.BaseStream)) throw new InvalidOperationException("Error.invalid_profile_file");

                        // deserialize peer
                        p = Com.EltaNex.Common.PeerService.PeerHelper.DeserializeObject(mems);
                        // The deserializer reads the peer from where the reader stopped, after the
                        // third inner signature. Properties and Picture are then set from the
                        // sections read above.
                        p.Properties = properties;
                        p.Picture = picture;
                    }
                }
            }
            return xObjectCreator.CreatePeer(p);
        }

        /// <summary>
        /// Reads three bytes from the stream's current position and advances it, so calls must
        /// follow the file's section order. It returns false if fewer than three bytes arrive or
        /// they differ from S, E and |.
        /// </summary>
        internal static bool checkSign(Stream str)
        {
            byte[] sign = new byte[3];

            if (str.Read(sign, 0, 3) != 3) return false;
            return sign[0] == 'S' && sign[1] == 'E' && sign[2] == '|'; //SE|
        }
    }
}
