/*
 * Remote facade that turns client calls about peers into calls on the peer service and its IPeer
 * objects, and returns DTOs built by ObjCreator. Most methods first call Assert, then load the
 * peer through LoadPeer or PeerService, act on it and convert the result. WAN discovery starts the
 * service-side search, also queries PeerMonitor directly, and passes every parsed peer through
 * CreatePeerDiscoverList. That method drops duplicates, the local peer and known peers in an
 * ordinary state. SaveProfile writes the local peer to a password-encrypted file. DeleteMessage
 * and the group send rely on Context.RemoteServer and the local peer from PeerService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using ZalreTix.Remote.Server;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Server.State;

using Com.EltaNex.Common.CalneDex;
using SEInterfaces;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Configuration;

using System.IO;
using System.Security.Cryptography;
using Com.EltaNex.Common.Serialization;

namespace ZalreTix.Server
{
    /// <summary>
    /// Remote Facade for Peer
    /// </summary>
    class XPeerService : XBaseService, IXPeerService
    {
        #region Ctor
        public XPeerService(IServerStateContext context)
            : base(context) { }
        #endregion

        #region Peer actions

        /// <summary>
        /// The peer on current computer
        /// </summary>
        public Guid LocalDbPeerId
        {
            get
            {
                /* add a chance to retrieve the peer id directly from the database
                 * because in RESTORE case, the record are not refreshed at the start up
                 * for batter performance but in the some meantime, we need the peer id
                 */
                try
                {
                    // Reads a stored value under a fixed key and parses it as a Guid; a missing or
                    // malformed value makes the conversion throw, and the catch turns any failure
                    // into Guid.Empty.
                    return new Guid(Convert.ToString(AConfigStorage.Get().Get("40FD1382-326A-4F4F-9A8F-F62F2516B436")));
                }
                catch { return Guid.Empty; }
            }
        }

        /// <summary>
        /// save the changes of the peer
        /// </summary>
        /// <param name="peer"></param>
        public void CommitLocally(XPeer peer)
        {
            Assert();
            // The stored peer is loaded first because the DTO only carries the new values;
            // UpdatePeer copies them onto it, and only then does CommitLocally persist the merged
            // object.
            IPeer _peer = this.LoadPeer(peer.Id, true);
            ObjCreator.UpdatePeer(_peer, peer);
            _peer.CommitLocally();
        }
        /// <summary>
        /// Undo the deleted peer.
        /// </summary>
        /// <param name="peerId"></param>
        /// <returns></returns>
        public XPeer UnDelete(Guid peerId)
        {
            Assert();
            IPeer peer = this.LoadPeer(peerId, true);
            peer.Undelete();
            // The DTO is built after Undelete so the caller receives the restored state rather
            // than the deleted one.
            return ObjCreator.CreatePeer(peer);
        }
        /// <summary>
        /// Determine if we already know the specified peer
        /// </summary>
        /// <param name="peerId"></param>
        /// <returns></returns>
        public bool IsKnownPeer(Guid peerId)
        {
            Assert();
            return PeerService.IsKnownPeer(peerId);
        }
        /// <summary>
        /// Create a new peer
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="name"></param>
        /// <param name="email"></param>
        /// <param name="description"></param>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        public XPeer CreatePeer(Guid pid, string name, string email, string description, string publicKey)
        {
            Assert();
            IPeer peer = PeerService.CreatePeer(pid, name, email, description, publicKey);
            return ObjCreator.CreatePeer(peer);
        }

        public XPeer CreatePeer(string name, string email, string description)
        {
            // The name passes through StringUtilities.Genuine before the peer is built, while
            // email and description are used as given.
            IPeer peer = PeerHelper.CreatePeer(StringUtilities.Genuine(name), email, description);
            return ObjCreator.CreatePeer(peer);
        }

		/// <summary>
        /// Find the peer on LAN
		/// </summary>
		/// <param name="sid">session id</param>
		/// <param name="pat">search pattern</param>
        public void DiscoverPeersOnLan(Guid sid,string pat)
        {
            Assert();
            // The search expression is the pattern with a "lan:" prefix, e.g. "bob" becomes
            // "lan:bob"; this method returns nothing.
            PeerService.DiscoverPeers(sid,"lan:" + pat);
        }

        /// <summary>
        /// Search peer on WAN
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="pat"></param>
        /// <returns></returns>
        public IList<XPeer> DiscoverPeersOnWan(Guid sid, string pat)
        {
            Assert();

            string exp = "wan:" + pat;
            // The service-side discovery uses the "wan:" expression, while the direct WAN lookup
            // below receives the bare pattern.
            PeerService.DiscoverPeers(sid, exp);

            List<Dictionary<string, string>> props = Com.EltaNex.Common.Global.PeerMonitor.SearchPeerOnWAN(pat);
            ArrayList arrayList = new ArrayList();

            // A null result from the WAN lookup skips the loop and yields an empty list.
            if (null != props)
            {
                Guid peerId = Guid.Empty;
                foreach (Dictionary<string, string> peerProps in props)
                {
                    // Reset on each entry so a failure before the id is parsed is traced with
                    // Guid.Empty, not the previous peer's id.
                    peerId = Guid.Empty;
                    try
                    {
                        string email = null;
                        // Email is optional; the "id", "name", "description" and "pk" keys are
                        // read without checks, so a missing key or an id that is not a valid Guid
                        // throws, and the catch skips only that entry.
                        if (peerProps.ContainsKey("email"))
                            email = peerProps["email"];

                        peerId = new Guid(peerProps["id"]);
                        IPeer peer = PeerService.CreatePeer(peerId, peerProps["name"], email, peerProps["description"], peerProps["pk"]);
                        // Marked as certified only when a "cert" key exists and its value is not
                        // "N" in any letter case: "Y" gives true, "n" gives false, and a missing
                        // key gives false.
                        peer.TempCertif = peerProps.ContainsKey("cert") && string.Compare("N", peerProps["cert"], true) != 0;
                        arrayList.Add(peer);
                    }
                    catch (Exception err)
                    {
                        Trace.WriteLine(string.Format(
                            "wan search peer error. id={0}, req={1}, error={2} "
                            , peerId, exp ?? string.Empty, err.ToString()));
                    }
                }
            }

            // Guid.Empty is passed as the peer to refresh; the first test in
            // CreatePeerDiscoverList already rejects that id, so the name-refresh branch is not
            // taken from here.
            return CreatePeerDiscoverList(arrayList, PeerService, ObjCreator, Guid.Empty);
        }

        /// <summary>
        /// Filters discovered peers into DTOs. Each IPeer counts once, and an empty id or the local
        /// peer's id is skipped. A peer already known is kept only when it is deleted, blacklisted,
        /// certified or has asked for certification. Example: [local, unknown A, A again, known B
        /// in normal state, known C blacklisted] gives [A, C]. Kept known peers are rebuilt from
        /// storage; unknown ones are converted as discovered.
        /// </summary>
        public static List<XPeer> CreatePeerDiscoverList(IList ml, IPeerService peerService, XObjectCreator objectCreator, Guid pid)
        {
            Guid pId = Guid.Empty;

            List<Guid> peerIds = new List<Guid>();
            List<XPeer> slist = new List<XPeer>();

            foreach (object o in ml)
            {
                if (o is IPeer
                    && ((pId = ((IPeer)o).Id) != Guid.Empty)
                    && !peerIds.Contains(pId)
                    && pId != Com.EltaNex.Common.Global.Data.PeerId)
                {
                    IPeer p = (IPeer)o;

                    if (peerService.IsKnownPeer(p.Id))
                    {
                        p = peerService.LoadPeerById(p.Id);
                        // Each flag is a bitwise test on the Characteristics mask, true only when
                        // all bits of that PeerCharacteristic value are set.
                        bool isBlackList = (((int)p.Characteristics) & ((int)PeerCharacteristic.BlackList)) == ((int)PeerCharacteristic.BlackList);
                        bool isCertified = (((int)p.Characteristics) & ((int)PeerCharacteristic.Certified)) == ((int)PeerCharacteristic.Certified);
                        bool isCertifyAsked = (((int)p.Characteristics) & ((int)PeerCharacteristic.CertifyAsked)) == ((int)PeerCharacteristic.CertifyAsked);

                        if (p.Id == pid)
                        {
                            // For the peer named by pid, the discovered name and description
                            // replace the stored ones on the loaded object.
                            if (p.Name != ((IPeer)o).Name || p.Description != ((IPeer)o).Description)
                            {
                                p.Name = ((IPeer)o).Name;
                                p.Description = ((IPeer)o).Description;
                            }
                        }

                        // A known peer in an ordinary state is skipped before its id is recorded,
                        // so a later duplicate of it is tested again and skipped again.
                        if (!p.IsDeleted && !isBlackList && !isCertified && !isCertifyAsked)
                            continue;
                    }
                    // The id is recorded only for peers that will be returned, so the next
                    // occurrence of the same id fails the Contains test.
                    peerIds.Add(pId);

                    bool isKnownPeer = peerService.IsKnownPeer(p.Id);
                    if (isKnownPeer)
                    {
                        IPeer pknown = peerService.LoadPeerById(p.Id);

                        if (!pknown.IsCertified && p.IsCertified)
                            pknown.TempCertif = true;

                        slist.Add(objectCreator.CreatePeer(pknown));
                    }
                    else
                        slist.Add(objectCreator.CreatePeer(p, false));
                }
            }

            return slist;
        }

        public XInstantMessage LoadMessageById(Guid messageId)
        {
            Assert();
            IInstantMessage im = PeerService.LoadMessageById(messageId);
            // A missing message gives null rather than an exception.
            if (im != null)
                return ObjCreator.CreateMessage(im);
            else
                return null;
        }

        public void ChangeProfileInfo(Guid id, string name, string email, string description, byte[] picture)
        {
            Assert();
            // All four fields are overwritten, so a null picture clears the stored one;
            // CommitChanges then saves them.
            IPeer peer = PeerService.LoadPeerById(id);
            peer.Name = name;
            peer.Email = email;
            peer.Description = description;
            peer.Picture = picture;
            peer.CommitChanges();
        }

        public void SendAccepationRequest(XPeer peer, string message)
        {
            Assert();
            IPeer p = this.LoadPeer(peer.Id, false);
            // A peer not yet stored is created from the DTO fields so the request can still be
            // sent; CommitLocally afterwards saves either the new or the existing peer.
            if (null == p)
                p = PeerService.CreatePeer(peer.Id, peer.Name, peer.Email,
                        peer.Description, peer.PublicKey);

            p.SendAcceptationRequest(message);
            p.CommitLocally();
        }

        public void SendAcceptationResponse(Guid id, bool response, bool force)
        {
            Assert();
            IPeer p = this.LoadPeer(id, false);
            // LoadPeer is called with false and its result is used without a null check, so the
            // peer must already be stored.
            p.SendAcceptationResponse(response, force);
        }

        /// <summary>
        /// File layout: "SE|" in clear, a 16-byte IV in clear, then an AES stream keyed by the
        /// password and IV holding "SE|", an Int32 length and the UTF-16 properties, "SE|", an
        /// Int32 length and the picture bytes (or 0 when there is none), "SE|", and the serialized
        /// peer. FileMode.Create replaces an existing file. Any reader must take the parts in this
        /// order.
        /// </summary>
        public void SaveProfile(string fileName, string password)
        {
            IPeer peer = PeerService.Local;
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                writeSign(fs);

                /* write clear iv */
                byte[] iv = Guid.NewGuid().ToByteArray();
                // A Guid's byte array is always 16 bytes, which matches the AES block size needed
                // for the IV.
                fs.Write(iv, 0, 16);

                /* write crypted stream */
                using (CryptoStream cs = AES.GetEncryptStream(fs, password, iv))
                {
                    writeSign(cs);

                    /* write properties */
                    BinaryWriter bw = new System.IO.BinaryWriter(cs);
                    byte[] val = Encoding.Unicode.GetBytes(peer.Properties);
                    // The byte length, not the character count, is written: a two-character string
                    // becomes 4 UTF-16 bytes and the length written is 4.
                    bw.Write(val.Length);
                    bw.Write(val, 0, val.Length);
                    // Flushed before the marker goes to the base stream, so the writer's data
                    // reaches the CryptoStream ahead of the marker bytes.
                    bw.Flush();
                    writeSign(bw.BaseStream);

                    /* write avatar */
                    val = peer.Picture;
                    if (val != null)
                    {
                        bw.Write(val.Length);
                        bw.Write(val, 0, val.Length);
                    }
                    else
                    {
                        // A zero length stands for "no picture" and keeps the layout the same, so
                        // a reader can always read a length here.
                        bw.Write((int)0);
                    }
                    bw.Flush();
                    writeSign(bw.BaseStream);

                    /* write certificate */
                    SerializationHelper.SerializeObject(cs, peer);

                    // FlushFinalBlock writes the final padded block; without it the encrypted data
                    // would end incomplete.
                    cs.FlushFinalBlock();
                    cs.Close();
                }
            }
        }


        /// <summary>
        /// Delete the peer locally
        /// </summary>
        /// <param name="peerId"></param>
        public void DeleteLocally(Guid peerId)
        {
            Assert();
            IPeer peer = this.LoadPeer(peerId, false);
            // LoadPeer with false is used without a null check, so the peer must exist.
            peer.DeleteLocally();
        }

        #endregion

        #region Messaging

        /// <summary>
        /// Get all received messages
        /// </summary>
        /// <param name="peerId"></param>
        /// <returns></returns>
        public IList<XInstantMessage> GetReceivedMessages(Guid peerId)
        {
            Assert();
            IPeer peer = this.LoadPeer(peerId, false);
            List<IInstantMessage> mlist = new List<IInstantMessage>();

            // The peer fills the list passed in, which is then converted into DTOs in one call.
            peer.FindReceivedMessages(mlist);
            return ObjCreator.CreateMessages(mlist);
        }

        /// <summary>
        /// Get all sent messages
        /// </summary>
        /// <param name="peerId"></param>
        /// <returns></returns>
        public IList<XInstantMessage> GetSentMessages(Guid peerId)
        {
            Assert();
            IPeer peer = this.LoadPeer(peerId, false);
            List<IInstantMessage> mlist = new List<IInstantMessage>();

            peer.FindSentMessages(mlist);
            return ObjCreator.CreateMessages(mlist);
        }

        /// <summary>
        /// Delete one message
        /// </summary>
        /// <param name="mid"></param>
        public void DeleteMessage(Guid mid)
        {
            Assert();
            // The message is loaded through the generic object service with the concrete
            // InstantMessage type; a wrong type also yields null through the "as" cast.
            IInstantMessage message = ObjectService.Load(typeof(InstantMessage), mid) as IInstantMessage;
            if (message == null)
                throw new NullReferenceException("Message " + mid + " not found");

            message.Delete();

            // Clients are told through the ReceiveMessage event, carrying the deleted message's
            // id, sender, content and date, which are read from the object after Delete.
            Context.RemoteServer.UpdateClients(EventType.ReceiveMessage, new PeerMessageReceivedArgs(message.Id, message.From, message.Content, message.DateReceive));
        }
        #endregion

        /// <summary>
        /// In which group your peer belongs
        /// </summary>
        public int BelongsToGroups(Guid peerId)
        {
            Assert();
            return PeerService.BelongsToGroups(peerId);
        }
        #region Messaging

        /// <summary>
        /// Send the message to a peer
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="message"></param>
        public void SendMessage(Guid pid, string message)
        {
            Assert();
            IPeer p = this.LoadPeer(pid, false);
            p.SendMessage(message);
        }
        /// <summary>
        /// Send the message to greoup
        /// </summary>
        /// <param name="pids"></param>
        /// <param name="message"></param>
        public void SendMessage(Guid cid, IList<Guid> pids, string message)
        {
            Assert();

            // A null list of recipients returns without sending anything.
            if (null == pids) return;

            List<IPeer> peers = new List<IPeer>();
            foreach (Guid pid in pids)
                peers.Add(PeerService.LoadPeerById(pid));

            // The conference message is created with the local peer as its author, and sent to each
            // peer of the conference (a line runs on the addressed peer only).
            Com.EltaNex.Common.CalneDex.SEConference.SEConfMessage msg = Com.EltaNex.Common.CalneDex.SEConference.SEConfFactory.CreateMessage(message, PeerService.Local);
            foreach (IPeer p in peers)
                p.SendMessage(cid, peers, msg);
        }
        #endregion

        #region Application scope action
        /// <summary>
        /// Load a peer by its id
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        /// <summary>
        /// The server reads its own storage each time, so a refresh asks nothing more.
        /// </summary>
        public XPeer LoadPeerById(Guid pid, bool refresh)
        {
            return LoadPeerById(pid);
        }

        public XPeer LoadPeerById(Guid pid)
        {
            Assert();
            IPeer peer = PeerService.LoadPeerById(pid);
            if (peer != null)
                return ObjCreator.CreatePeer(peer);
            else
                return null;
        }

        /// <summary>
        /// Get all known peers
        /// </summary>
        /// <returns></returns>
        public IList<XPeer> GetKnownPeers()
        {
            Assert();
            List<IPeer> peers = PeerService.GetKnownPeers();
            // The list is sized to the peer count up front; the order of the service's list is
            // kept.
            List<XPeer> xpeers = new List<XPeer>(peers.Count);
            foreach (IPeer peer in peers)
                xpeers.Add(ObjCreator.CreatePeer(peer));
            return xpeers;
        }

        public bool CheckCertification(Guid pid)
        {
            Assert();
            Assert();

            IPeer p = PeerService.LoadPeerById(pid);
            // An unknown peer is reported as not certified.
            if (null != p) return p.CheckCertification();

            return false;
        }

        public bool AskForCertification()
        {
            Assert();
            Assert();

            // The local peer is looked up by the global local id; if it is not found, no request
            // is made and false is returned.
            IPeer local = PeerService.LoadPeerById(Com.EltaNex.Common.Global.Data.PeerId);
            if (null != local) return local.AskForCertification();

            return false;
        }

        public XPeer GetLocalPeer()
        {
            Assert();
            return ObjCreator.CreatePeer(PeerService.Local);
        }

        /// <summary>
        /// Writes the three ASCII bytes 'S', 'E', '|' that SaveProfile uses as a section marker.
        /// </summary>
        static private void writeSign(Stream str)
        {
            str.WriteByte((byte)'S');
            str.WriteByte((byte)'E');
            str.WriteByte((byte)'|');
        }
        #endregion

        #region Synchronization

        public void AskForFullSync(Guid pid)
        {
            this.Assert();
            IPeer peer = this.LoadPeer(pid, false);
            // LoadPeer with false is used without a null check here and in Offline and Online, so
            // the peer must exist.
            peer.AskFullSync();
        }

        public void Offline(Guid pid)
        {
            this.Assert();
            IPeer peer = LoadPeer(pid, false);
            peer.Offline();
        }

        public void Online(Guid pid)
        {
            this.Assert();
            IPeer peer = this.LoadPeer(pid, false);
            peer.Online();
        }

        #endregion

    }
}
