/*
 * Translates the server core's groups, documents, releases, check-outs, peers, folders, messages,
 * permissions, progress and search results into the X-prefixed transfer types, and turns a few of
 * them (actions, group types, characteristics, permissions, peers and groups) back the other way.
 * The class holds no state, so any instance can be used from any caller. Composite conversions
 * call the smaller ones: a document pulls in its characteristics and global progress, a check-out
 * its peer and release, and a group its characteristics and type. Flag enums are translated bit by
 * bit through AddCharacteristics, so the two sides' numeric values never have to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZalreTix.Remote.EventArgument;
using Com.EltaNex.Common.GroupService;
using ZalreTix.Remote.Dto;
using SEInterfaces.SearchEngine;
using Com.EltaNex.Common.DocumentService;
using ZalreTix.Remote;
using SEInterfaces;
using Com.EltaNex.Common.CalneDex;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.FolderService;
using ReleaseCharacteristic = SEInterfaces.RelCharact;
using DocumentCharacteristic = SEInterfaces.DocCharact;

namespace ZalreTix.Server
{
    /// <summary>
    /// Convert DrareNor объекты в Сетевые данные
    /// </summary>
    public class XObjectCreator
    {

        /// <summary>
        /// Maps each listed state to its transfer counterpart: CREATED becomes Add, and the other
        /// four keep their names. Any state not listed, including ones added to GroupState later,
        /// becomes XGroupState.None rather than throwing.
        /// </summary>
        public XGroupState Create(GroupState state)
        {
            switch(state)
            {
                case GroupState.CREATED:
                    return XGroupState.Add;
                case GroupState.DbAlreadyExist:
                    return XGroupState.DbAlreadyExist;
                case GroupState.DbNotFoundForSend:
                    return XGroupState.DbNotFoundForSend;
                case GroupState.GroupNotRegistered:
                    return XGroupState.GroupNotRegistered;
                case GroupState.RegistrationNotFound:
                    return XGroupState.RegistrationNotFound;
                default:
                    return XGroupState.None;
            }
        }
        /// <summary>
        /// Builds the result tree depth-first. It returns one XSearchResult per input node and
        /// keeps the same shape, so a node with three subnodes yields a result with three children,
        /// each converted the same way.
        /// </summary>
        public XSearchResult Create(SESearchTreeNode node)
        {
            XSearchResult xnode;
            // A node that holds a document is wrapped as a document and one that holds a release
            // as a release. Any other object, or none, gives an empty wrapper. That wrapper is
            // still kept, so the node's children are not lost.
            if (node.SEObject is IDocument)
                xnode = new XSearchResult(Create((IDocument)node.SEObject));
            else if (node.SEObject is IRelease)
                xnode = new XSearchResult(Create((IRelease)node.SEObject));
            else
                xnode = new XSearchResult(null);

            // The recursive call never returns null, so every subnode ends up in the result,
            // including empty wrappers.
            foreach(SESearchTreeNode subnode in node.Nodes)
             {
                 XSearchResult xsubnode = Create(subnode);

                 if (xsubnode != null)
                     xnode.Nodes.Add(xsubnode);
             }
            

            return xnode;

        }

        /// <summary>
        /// Outgoing direction of the action mapping: five actions keep their names, and anything
        /// else, UnknownAction included, is sent as UnknownInvitation.
        /// </summary>
        public XGroupAction Create(GroupAction action)
        {
            switch(action)
            {
                case GroupAction.CantLeaveModerator:
                    return XGroupAction.CantLeaveModerator;
                case GroupAction.Join:
                    return XGroupAction.Join;
                case GroupAction.JoinWithoutPassword:
                    return XGroupAction.JoinWithoutPassword;
                case GroupAction.Leave:
                    return XGroupAction.Leave;
                case GroupAction.RejectInvitation:
                    return XGroupAction.RejectInvitation;
                default:
                    return XGroupAction.UnknownInvitation;
            }
        }

        /// <summary>
        /// Incoming direction: the same five actions map back by name, and any other transfer
        /// value, UnknownInvitation included, becomes UnknownAction. So an unknown value crossing
        /// twice does not return to the value it started as.
        /// </summary>
        public GroupAction Create(XGroupAction action)
        {
            switch(action)
            {
                case XGroupAction.CantLeaveModerator:
                    return GroupAction.CantLeaveModerator;
                case XGroupAction.Join:
                    return GroupAction.Join;
                case XGroupAction.JoinWithoutPassword:
                    return GroupAction.JoinWithoutPassword;
                case XGroupAction.Leave:
                    return GroupAction.Leave;
                case XGroupAction.RejectInvitation:
                    return GroupAction.RejectInvitation;
                default:
                    return GroupAction.UnknownAction;
            }
        }

        /// <summary>
        /// Keeps the object and peer ids of the core permission and reduces its rights to the four
        /// booleans built by CreateSimplePermission.
        /// </summary>
        public XPeerObjectPermission CreatePermission(Permission p)
        {
            XPeerObjectPermission xp =
                    new XPeerObjectPermission(p.ConcernedObject, p.ConcernedPeer,CreateSimplePermission(p));

            return xp;
        }

        /// <summary>
        /// Only Read, Write, Delete and ChangeRight are read. Any other right the core permission
        /// holds does not reach the transfer object.
        /// </summary>
        public XPermission CreateSimplePermission(Permission p)
        {
            bool cr = p.hasPerm(RightEnum.Read);
            bool cw = p.hasPerm(RightEnum.Write);
            bool cd = p.hasPerm(RightEnum.Delete);
            bool cc = p.hasPerm(RightEnum.ChangeRight);

            return new XPermission(cr,cw,cd,cc);
        }

        public Permission CreatePermissionFromX(XPeerObjectPermission p)
        {
            // Starts from an empty rights value and only switches rights on. A flag that is false
            // in the transfer object therefore leaves that right off, and never clears something
            // set elsewhere.
            Permission perm = new Permission(p.ObjectId,p.PeerId,0);

            if (p.Perm.CanRead) perm.setPerm(RightEnum.Read, true);
            if (p.Perm.CanWrite) perm.setPerm(RightEnum.Write, true);
            if (p.Perm.CanDelete) perm.setPerm(RightEnum.Delete, true);
            if (p.Perm.CanChange) perm.setPerm(RightEnum.ChangeRight, true);


            return perm;
        }

        /// <summary>
        /// Rebuilds the server-side context in three steps: the previous default permission goes
        /// through CreatePermissionFromX, each changed peer id is resolved to a peer object, and
        /// the ApplySon flag is copied as is.
        /// </summary>
        public SavePermissionContext CreateSavePermissionContextFromX(XSavePermissionContext xspi)
        {
            SavePermissionContext spi = new SavePermissionContext(CreatePermissionFromX(xspi.PreviousDefaultPermission));
            // The peer service comes from the process-wide singleton, so it must already be set up
            // before a client's save request is converted.
            IPeerService peerSvc = PeerServiceSingleton.Get();

            // Loads one peer per id, in the order the client sent them. Duplicate ids are loaded
            // and added again each time they appear.
            foreach (Guid id in xspi.ChangedPeers)
            {
                spi.ChangedPeers.Add(peerSvc.LoadPeerById(id));
            }

            spi.ApplySon = xspi.ApplySon;

            return spi;
        }

        /// <summary>
        /// A plain copy of six progress fields with no derived values; the transfer object reports
        /// exactly what the core state held when this was called.
        /// </summary>
        public XGlobalProgress Create(GlobalProgressState gp)
        {
            XGlobalProgress xgp = new XGlobalProgress
            {
                CompletedReleases = gp.CompletedReleases,
                Count = gp.Count,
                DownloadedSize = gp.DownloadedSize,
                IsComplete = gp.IsComplete,
                Progress = gp.Progress,
                TotalSize = gp.TotalSize
            };
            return xgp;
        }

        /// <summary>
        /// Создать список XRelease из списка
        /// </summary>
        public IList<XRelease> Create(IList<IRelease> releases)
        {

            // Converts element by element through Create(IRelease) into a new list. A null entry
            // becomes a null entry, so the output has the same length and order as the input.
            return releases.Select(release => Create(release)).ToList();
        }

        /// <summary>
        /// Returns null for a null release. Otherwise it fills every transfer field from the
        /// release, its characteristics and its owning document.
        /// </summary>
        public XRelease Create(IRelease release)
        {
            if (release == null) return null;

            // The release must be the concrete Release type, because MergeResume is read through a
            // cast, and its Document must be set, because GroupId comes from it. A missing author
            // is sent as the name "???", and Description is always sent empty.
            XRelease xrelease = new XRelease(release.Id)
                                    {
                                        Name = release.Name,
                                        MergeResume = ((Release)release).MergeResume,
                                        IsDeleted = release.IsDeleted,
                                        AuthorId = release.AuthorId,
                                        Characteristics = CreateCharacteristics(release.Characteristics),
                                        DateCreate = release.DateCreate,
                                        DateDelete = release.DateDelete,
                                        DateUpdate = release.DateUpdate,
                                        Description = string.Empty,
                                        ModifierId = release.ModifierId,
                                        FullPath = release.FullPath,
                                        SeFullPath = release.SEFullPath,
                                        Progress = release.Progress,
                                        Sequence = release.Sequence,
                                        DocumentId = release.DocumentId,
                                        BaseReleaseId = release.BaseReleaseId,
                                        ReleaseContentId = release.ReleaseContentId,
                                        ReleaseValidateId = release.ReleaseValidateId,
                                        Comment = release.Comment,
                                        Signature = release.Signature,
                                        DocumentSignature = release.DocumentSignature,
                                        DocumentSize = release.DocumentSize,
                                        IsQuaratine = release.IsQuarantine,
                                        IsInConflict = release.IsInConflict,
                                        IsValidated = release.IsValidated,
                                        IsComplete = release.IsComplete,
                                        Size = release.Size,
                                        IsRead = release.IsRead,
                                        AuthorName = release.Author == null ? "???" : release.Author.Name,
                                        GroupId = release.Document.GroupId
                                    };

            return xrelease;
        }

        /// <summary>
        /// Converts element by element through Create(IDocument). That method has no null check, so
        /// a null entry fails here instead of producing a null element.
        /// </summary>
        public IList<XDocument> Create(IList<IDocument> documents)
        {

            return documents.Select(document => Create(document)).ToList();
        }

        /// <summary>
        /// Returns null for a null check-out. Otherwise it combines the converted peer (sent as a
        /// database object through the one-argument CreatePeer), the converted release and the
        /// check-out date.
        /// </summary>
        public XCheckOut Create(CheckOut checkOut)
        {
            if (checkOut == null) return null;

            XCheckOut xcheckOut = new XCheckOut(CreatePeer(checkOut.Peer), Create(checkOut.Release),checkOut.CheckedOutDate);

            return xcheckOut;
        }

        public IList<XCheckOut> Create(IList<CheckOut> checks)
        {

            // Element by element, so null check-outs in the input show up as null entries in the
            // output.
            return checks.Select(check => Create(check)).ToList();
        }
        

        /// <summary>
        /// The document must be non-null and of the concrete Document type, since Signature is read
        /// through a cast. Flags, sizes, ids and paths are copied either in the initializer or in
        /// the assignments after it.
        /// </summary>
        public XDocument Create(IDocument document)
        {
            XDocument xdocument = new XDocument(document.Id)
            {
                Signature = ((Document)document).Signature,
                IsRead = document.IsRead,
                Characteristics = CreateCharacteristics(document.Characteristics),
                Description = document.Description,
                AuthorId = document.AuthorId,
                DateCreate = document.DateCreate,
                DateDelete = document.DateDelete,
                DateUpdate = document.DateUpdate,
                FolderId = document.FolderId,
                FullPath = document.FullPath,
                SEFullPath = document.SEFullPath,
                Name = document.Name,
                IsDeleted = document.IsDeleted,
                IsEarly = document.IsEarly                
            };

            xdocument.SEFullPath = document.SEFullPath;
            // The global progress is computed by the document when this line runs, then flattened
            // by Create(GlobalProgressState), so the client receives a snapshot of it.
            xdocument.GlobalProgress = Create(document.GetGlobalProgressState());
            xdocument.GroupId = document.GroupId;
            xdocument.IsCheckOut = document.IsCheckedOut;
            xdocument.IsCheckOutForced = document.IsCheckOutForced;
            xdocument.IsComplete = document.IsComplete;
            xdocument.IsInConflict = document.IsInConflict;
            xdocument.IsRead = document.IsRead;
            xdocument.ModifierId = document.ModifierId;
            xdocument.Progress = document.Progress;
            xdocument.ReleaseId = document.ReleaseId;
            xdocument.Size = document.Size;
            xdocument.Version = document.Version;



            return xdocument;
        }

        /// <summary>
        /// Peers converted through this overload are always marked as database objects; call the
        /// two-argument form to send a peer that is not one.
        /// </summary>
        public XPeer CreatePeer(IPeer peer)
        {
            return CreatePeer(peer, true);
        }

        /// <summary>
        /// Rebuilds a core Peer from client data. Characteristics is reset to 0, so flags such as
        /// Connected or Accepted that the client holds are never taken over from the transfer
        /// object. There is no null check on the input.
        /// </summary>
        public IPeer CreatePeer(XPeer peer)
        {
            Peer tmp = new Peer
                           {
                               Id = peer.Id,
                               DateDelete = peer.DateDelete,
                               DateCreate = peer.DateCreate,
                               DateUpdate = peer.DateUpdate,
                               Description = peer.Description,
                               Name = peer.Name,
                               Email = peer.Email,
                               PublicKey = peer.PublicKey,
                               Properties = peer.Properties,
                               IsOnline = peer.IsOnline,
                               Characteristics = 0,
                               IsDeleted = peer.IsDeleted,
                               TempCertif = peer.TempCertif
                           };

            return tmp;
        }

        /// <summary>
        /// Returns null for a null peer. The isDbObject argument is passed through unchanged, and
        /// the characteristics are translated after the online flag is folded in.
        /// </summary>
        public XPeer CreatePeer(IPeer peer, bool isDbObject)
        {
            if (peer == null) return null;

            XPeer xpeer = new XPeer(peer.Id)
                              {
                                  DateDelete = peer.DateDelete,
                                  DateCreate = peer.DateCreate,
                                  DateUpdate = peer.DateUpdate,
                                  Description = peer.Description,
                                  Name = peer.Name,
                                  Email = peer.Email,
                                  PublicKey = peer.PublicKey,
                                  Properties = peer.Properties,
                                  IsOnline = peer.IsOnline,
                                  // an online peer is a connected one (the flag the client reads)
                                  Characteristics = CreateCharacteristics(peer.Characteristics | (peer.IsOnline ? PeerCharacteristic.Connected : 0)),
                                  IsDeleted = peer.IsDeleted,
                                  IsDbObject = isDbObject,
                                  TempCertif = peer.TempCertif
                              };

            return xpeer;
        }

        /// <summary>
        /// Создать xmessage из message
        /// </summary>
        public XInstantMessage CreateMessage(IInstantMessage message)
        {
            // Unlike the release and folder conversions, a null message throws. Because of that,
            // one null entry makes the whole list conversion below fail.
            if (message == null) throw new ArgumentNullException("message");

            XInstantMessage xmessage = new XInstantMessage(message.Id)
            {
                GroupId = message.GroupId,
                FromId = message.From,
                ToId = message.To,
                DateReceive = message.DateReceive,
                Content = message.Content,
                Processed = message.Processed,
                IsDeleted=message.IsDeleted
            };

            return xmessage;
        }

        /// <summary>
        /// Create a list of XInstantMessages based on a list of IInstantMessages
        /// </summary>
        public IList<XInstantMessage> CreateMessages(IEnumerable<IInstantMessage> messages)
        {
            // Converts each message through CreateMessage and keeps the input order. Any null
            // element raises ArgumentNullException out of this call.
            return messages.Select(message => CreateMessage(message)).ToList();
        }

        /// <summary>
        /// Free and Open keep their names. Every other core type is sent as Private, so a value
        /// unknown to this switch grants no wider access on the client.
        /// </summary>
        public ZalreTix.Remote.XGroupType CreateGroupType(Com.EltaNex.Common.GroupService.GroupType gt)
        {
            switch(gt)
            {
                case Com.EltaNex.Common.GroupService.GroupType.Free:
                    return ZalreTix.Remote.XGroupType.Free;
                case Com.EltaNex.Common.GroupService.GroupType.Open:
                    return ZalreTix.Remote.XGroupType.Open;
                default: return ZalreTix.Remote.XGroupType.Private;
            }
        }

        /// <summary>
        /// The reverse switch has the same fallback: any transfer value other than Free or Open
        /// becomes Private.
        /// </summary>
        public Com.EltaNex.Common.GroupService.GroupType CreateGroupType(ZalreTix.Remote.XGroupType gt)
        {
            switch(gt)
            {
                case ZalreTix.Remote.XGroupType.Free: return Com.EltaNex.Common.GroupService.GroupType.Free;
                case ZalreTix.Remote.XGroupType.Open: return Com.EltaNex.Common.GroupService.GroupType.Open;
                default: return Com.EltaNex.Common.GroupService.GroupType.Private;
            }
        }

        /// <summary>
        /// Uses the one-argument CreatePeer, so every peer in the list is marked as a database
        /// object, and null peers become null entries.
        /// </summary>
        public IList<XPeer> CreatePeers(IEnumerable<IPeer> peers)
        {
            return peers.Select(peer => CreatePeer(peer)).ToList();
        }

        /// <summary>
        /// Each group goes through CreateGroup, which throws on null, so the list is either fully
        /// converted or not returned at all.
        /// </summary>
        public IList<XGroup> CreateGroups(IEnumerable<IGroup> groups)
        {
            List<XGroup> ret = new List<XGroup>();
            
            foreach(IGroup grp in groups)
            {
                ret.Add(CreateGroup(grp));
            }

            return ret;
        }

        /// <summary>
        /// Null folders become null entries, because CreateFolder returns null for them.
        /// </summary>
        public IList<XFolder> CreateFolders(IEnumerable<IFolder> folders)
        {
            return folders.Select(folder => CreateFolder(folder)).ToList();
        }

        /// <summary>
        /// Each line copies one release flag into its transfer flag when all of its bits are set in
        /// the input. Core flags that are not listed here are dropped, and the Completed check runs
        /// twice with the same result.
        /// </summary>
        public XReleaseCharacteristics CreateCharacteristics(RelCharact charac)
        {
            XReleaseCharacteristics ch = XReleaseCharacteristics.None;
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.Completed, (int)XReleaseCharacteristics.Completed);
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.InConflict, (int)XReleaseCharacteristics.InConflict);
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.InQuarantine, (int)XReleaseCharacteristics.InQuarantine);
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.IsVirtual, (int)XReleaseCharacteristics.IsVirtual);
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.MergeError, (int)XReleaseCharacteristics.MergeError);            
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.Completed, (int)XReleaseCharacteristics.Completed);
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.SignatureError, (int)XReleaseCharacteristics.SignatureError);
            ch = (XReleaseCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)ReleaseCharacteristic.Validated, (int)XReleaseCharacteristics.Validated);

            return ch;
        }
        /// <summary>
        /// Same technique for groups: seven core flags are tested one at a time, and the matching
        /// transfer bits are OR'ed into a value that starts at None.
        /// </summary>
        public XGroupCharacteristics CreateCharacteristics(GroupCharacteristic charac)
        {
            XGroupCharacteristics ch = XGroupCharacteristics.None;
            ch = (XGroupCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)GroupCharacteristic.GroupDeleting, (int)XGroupCharacteristics.GroupDeleting);
            ch = (XGroupCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)GroupCharacteristic.GroupRefreshing, (int)XGroupCharacteristics.GroupRefreshing);
            ch = (XGroupCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)GroupCharacteristic.Ready, (int)XGroupCharacteristics.Ready);
            ch = (XGroupCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)GroupCharacteristic.WaitingData, (int)XGroupCharacteristics.WaitingData);
            ch = (XGroupCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)GroupCharacteristic.MergeError, (int)XGroupCharacteristics.MergeError);
            ch = (XGroupCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)GroupCharacteristic.Completed, (int)XGroupCharacteristics.Completed);
            ch = (XGroupCharacteristics)AddCharacteristics((int)ch, (int)charac, (int)GroupCharacteristic.FileDownloadForDocsBegun, (int)XGroupCharacteristics.FileDownloadForDocsBegun);

            return ch;
        }

        /// <summary>
        /// Maps a single exact flag value directly. A combined set, such as Ready together with
        /// Completed, is translated bit by bit, like the forward mapping above.
        /// </summary>
        public GroupCharacteristic CreateCharacteristics(XGroupCharacteristics charac)
        {
            // Handles the common case of a single exact flag. A value that matches none of these
            // cases, for example two flags combined, goes to the default branch.
            switch (charac)
            {
                case XGroupCharacteristics.GroupRefreshing: return GroupCharacteristic.GroupRefreshing;
                case XGroupCharacteristics.Ready: return GroupCharacteristic.Ready;
                case XGroupCharacteristics.WaitingData: return GroupCharacteristic.WaitingData;
                case XGroupCharacteristics.MergeError: return GroupCharacteristic.MergeError;
                case XGroupCharacteristics.Completed: return GroupCharacteristic.Completed;
                case XGroupCharacteristics.FileDownloadForDocsBegun: return GroupCharacteristic.FileDownloadForDocsBegun;
                case XGroupCharacteristics.GroupDeleting: return GroupCharacteristic.GroupDeleting;
                default:
                    // Tests each transfer flag in turn against the combined value. For Ready plus
                    // Completed, the Ready and Completed tests pass and the result holds both core
                    // flags; bits that no line tests are dropped.
                    int r = (int)GroupCharacteristic.None;
                    r = AddCharacteristics(r, (int)charac, (int)XGroupCharacteristics.GroupDeleting, (int)GroupCharacteristic.GroupDeleting);
                    r = AddCharacteristics(r, (int)charac, (int)XGroupCharacteristics.GroupRefreshing, (int)GroupCharacteristic.GroupRefreshing);
                    r = AddCharacteristics(r, (int)charac, (int)XGroupCharacteristics.Ready, (int)GroupCharacteristic.Ready);
                    r = AddCharacteristics(r, (int)charac, (int)XGroupCharacteristics.WaitingData, (int)GroupCharacteristic.WaitingData);
                    r = AddCharacteristics(r, (int)charac, (int)XGroupCharacteristics.MergeError, (int)GroupCharacteristic.MergeError);
                    r = AddCharacteristics(r, (int)charac, (int)XGroupCharacteristics.Completed, (int)GroupCharacteristic.Completed);
                    r = AddCharacteristics(r, (int)charac, (int)XGroupCharacteristics.FileDownloadForDocsBegun, (int)GroupCharacteristic.FileDownloadForDocsBegun);
                    return (GroupCharacteristic)r;
            }
        }



        /// <summary>
        /// The result starts at 0, so it holds only the seven document flags tested below; any
        /// other bits in the core value do not appear on the client.
        /// </summary>
        public XDocumentCharacteristics CreateCharacteristics(DocCharact charac)
        {
            int r = 0;
            r = AddCharacteristics(r, (int)charac, (int)DocumentCharacteristic.Completed, (int)XDocumentCharacteristics.Completed);
            r = AddCharacteristics(r, (int)charac, (int)DocumentCharacteristic.MergeError, (int)XDocumentCharacteristics.MergeError);
            r = AddCharacteristics(r, (int)charac, (int)DocumentCharacteristic.InConflict, (int)XDocumentCharacteristics.InConflict);
            r = AddCharacteristics(r, (int)charac, (int)DocumentCharacteristic.IsVirtual, (int)XDocumentCharacteristics.IsVirtual);
            r = AddCharacteristics(r, (int)charac, (int)DocumentCharacteristic.InQuarantine, (int)XDocumentCharacteristics.InQuarantine);
            r = AddCharacteristics(r, (int)charac, (int)DocumentCharacteristic.SignatureError, (int)XDocumentCharacteristics.SignatureError);
            r = AddCharacteristics(r, (int)charac, (int)DocumentCharacteristic.Validated, (int)XDocumentCharacteristics.Validated);
            return (XDocumentCharacteristics)r;
        }

        /// <summary>
        /// Add specific characteristics
        /// </summary>
        private static int AddCharacteristics(int buffer, int reference, int test, int add)
        {
            // The test passes only when every bit of the test value is set in the reference. With
            // reference 5 and test 4, 5 & 4 is 4, so the add bits are OR'ed in; with test 6, 5 & 6
            // is 4, not 6, so buffer is returned unchanged.
            if ((reference & test) == test) buffer |= add;
            return buffer;
        }

        /// <summary>
        /// Six core flags map one to one. Accepted is the only one that sets several transfer flags
        /// at once, and a peer without it gets none of those four.
        /// </summary>
        public XPeerCharacteristics CreateCharacteristics(PeerCharacteristic charac)
        {
            int r = 0;
            r = AddCharacteristics(r, (int)charac, (int)PeerCharacteristic.Completed, (int)XPeerCharacteristics.Completed);
            r = AddCharacteristics(r, (int)charac, (int)PeerCharacteristic.Connected, (int)XPeerCharacteristics.Connected);
            r = AddCharacteristics(r, (int)charac, (int)PeerCharacteristic.MergeError, (int)XPeerCharacteristics.MergeError);
            r = AddCharacteristics(r, (int)charac, (int)PeerCharacteristic.ReadyForTransfer, (int)XPeerCharacteristics.ReadyForTransfer);
            r = AddCharacteristics(r, (int)charac, (int)PeerCharacteristic.WaitingData, (int)XPeerCharacteristics.WaitingData);
            r = AddCharacteristics(r, (int)charac, (int)PeerCharacteristic.PasswordValidated, (int)XPeerCharacteristics.PasswordValidated);
            // an accepted peer (the core's FRIEND, IsContact, IsUser) is the client's friend, contact and user, who
            // can receive a message
            r = AddCharacteristics(r, (int)charac, (int)PeerCharacteristic.Accepted, (int)(XPeerCharacteristics.Friend | XPeerCharacteristics.IsContact | XPeerCharacteristics.IsUser | XPeerCharacteristics.CanReceiveMessage));
            return (XPeerCharacteristics)r;
        }

        /// <summary>
        /// Returns null for a null folder. Both path properties on the transfer object, SeFullPath
        /// and SEFullPath, are filled from the same core path, and ParentFolder takes the parent's
        /// id.
        /// </summary>
        public XFolder CreateFolder(IFolder folder)
        {
            if (folder == null) return null;
            
            XFolder xfolder = new XFolder(folder.Id)
                                  {
                                      AuthorId = folder.AuthorId,
                                      DateCreate = folder.DateCreate,
                                      DateDelete = folder.DateDelete,
                                      DateUpdate = folder.DateUpdate,
                                      Description = folder.Description,
                                      FullPath = folder.FullPath,
                                      GroupId = folder.GroupId,
                                      HasFolders = folder.HasFolders,
                                      HasFoldersDeleted = folder.HasFoldersDeleted,
                                      ModifierId = folder.ModifierId,
                                      ParentFolder = folder.ParentId,
                                      SeFullPath = folder.SEFullPath,
                                      Name = folder.Name,
                                      IsDeleted = folder.IsDeleted,
                                      SEFullPath = folder.SEFullPath
                                  };
            return xfolder;

        }

        /// <summary>
        /// A null group throws rather than returning null. The four byte arrays must be non-null,
        /// since their lengths are read directly.
        /// </summary>
        public XGroup CreateGroup(IGroup grp)
        {
            if (grp == null) throw new ArgumentNullException("grp");

            XGroup xgroup = new XGroup(grp.Id)
                                {
                                    AuthorId = grp.AuthorId,
                                    DateCreate = grp.DateCreate,
                                    DateDelete = grp.DateDelete,
                                    DateUpdate = grp.DateUpdate,
                                    Description = grp.Description,
                                    FullPath = grp.FullPath,
                                    Name = grp.Name,
                                    Characteristics = CreateCharacteristics(grp.Characteristics),
                                    GroupType = CreateGroupType(grp.Type),
                                    HasModerator = grp.HasModerator,
                                    AccessGranted = grp.AccessGranted,
                                    AmLeft = grp.AmLeft,
                                    AmRegistered = grp.AmRegistered,
                                    AmRevoked = grp.AmRevoked,
                                    PasswordRequired = grp.PasswordRequired,
                                    Password = grp.Password,
                                    IsDeleted = grp.IsDeleted,
                                    SEFullPath = grp.SEFullPath,
                                    RealIV = new byte[grp.RealIV.Length]
                                };

            // Each IV and key array is copied into a new array of the same length, so the transfer
            // object never shares a buffer with the core group, and changing one does not alter
            // the other.
            Array.Copy(grp.RealIV, xgroup.RealIV, grp.RealIV.Length);
            xgroup.IV = new byte[grp.IV.Length];
            Array.Copy(grp.IV, xgroup.IV, grp.IV.Length);
            xgroup.Key = new byte[grp.Key.Length];
            Array.Copy(grp.Key, xgroup.Key, grp.Key.Length);
            xgroup.RealKey = new byte[grp.RealKey.Length];
            Array.Copy(grp.RealKey, xgroup.RealKey, grp.RealKey.Length);

            return xgroup;
        }
       
        /// <summary>
        /// Only the name and description are taken from the client. Every other peer field,
        /// including characteristics and keys, is left as it was.
        /// </summary>
        public void UpdatePeer(IPeer tmp,XPeer peer)
        {
            tmp.Name = peer.Name;
            tmp.Description = peer.Description;
            
        }

        /// <summary>
        /// The group must be the concrete Group type. FullPath, SEFullPath, HasModerator and
        /// Password are not written back, and the characteristics and type go through the reverse
        /// mappings above.
        /// </summary>
        public void UpdateGroup(IGroup group,XGroup grp)
        {
            ((Group)group).AuthorId = grp.AuthorId;
            ((Group)group).DateCreate = grp.DateCreate;
            ((Group)group).DateDelete = grp.DateDelete;
            ((Group)group).DateUpdate = grp.DateUpdate;
            ((Group)group).Description = grp.Description;            
            ((Group)group).Name = grp.Name;
            ((Group)group).Characteristics = CreateCharacteristics(grp.Characteristics);
            ((Group)group).Type = CreateGroupType(grp.GroupType);
            ((Group)group).AccessGranted = grp.AccessGranted;
            ((Group)group).AmLeft = grp.AmLeft;
            ((Group)group).AmRegistered = grp.AmRegistered;
            ((Group)group).AmRevoked = grp.AmRevoked;
            ((Group)group).PasswordRequired = grp.PasswordRequired;
            ((Group)group).IsDeleted = grp.IsDeleted;
            // RealIV and RealKey are copied into the group's existing arrays, which must already
            // be at least as long as the incoming ones or Array.Copy throws. IV and Key, in
            // contrast, are replaced with new arrays sized to the incoming data.
            Array.Copy(grp.RealIV, group.RealIV, grp.RealIV.Length);
            group.IV = new byte[grp.IV.Length];
            Array.Copy(grp.IV, group.IV, grp.IV.Length);
            group.Key = new byte[grp.Key.Length];
            Array.Copy(grp.Key, group.Key, grp.Key.Length);
            Array.Copy(grp.RealKey,group.RealKey,grp.RealKey.Length);
        }
    }
}
