using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.SEConference;
using Com.EltaNex.Common.GroupService;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace Com.EltaNex.Common.PeerService
{
    /// <summary>
    /// Creates, destroys, parameters and maintains Peers.
    /// It has also methods to find instances of AbstractPeer according to a criteria.
    /// </summary>
    public interface IPeerService
    {
        // Load properties of the client-server database peer
        void Init();
        // Event publishing
        /// <summary>
        /// event when a peer has been created or modified
        /// </summary>
        event PeerCreatedOrModifiedHandler PeerCreatedOrModified;
        /// <summary>
        /// when a peer message is received
        /// </summary>
        event PeerMessageReceivedHandler PeerMessageReceived;
        /// <summary>
        /// when a message has been sent to a peer (for signing in local chat window)
        /// </summary>
        event PeerMessageReceivedHandler PeerMessageSent;
        /// <summary>
        /// when a conference message have been received
        /// </summary>
        event ConfMessageReceivedHandler PeerConfMessageReceived;
        /// <summary>
        /// when a peer is online
        /// </summary>
        event EventHandler<PeerEventArgs> PeerOnline;
        /// <summary>
        /// when a peer is proposed for acceptation
        /// </summary>
        event EventHandler<PeerEventArgs> PeerAcceptationRequest;
        /// <summary>
        /// when a message is sent to peer for acceptation
        /// </summary>
        event EventHandler<PeerEventArgs> PeerAcceptationRequestMessage;
        /// <summary>
        /// when a peer goes offline
        /// </summary>
        event EventHandler<PeerEventArgs> PeerOffline;
        /// <summary>
        /// when the data of a peer have been modified
        /// </summary>
        event EventHandler<PeerEventArgs> PeerDataChanged;
        /// <summary>
        /// when a peer has been deleted
        /// </summary>
        event PeerDeletedHandler PeerDeleted;
        /// <summary>
        /// when a peer has been "undeleted"
        /// </summary>
        event PeerUndeletedHandler PeerUndeleted;
        /// <summary>
        /// when peers have been discovered on the network
        /// </summary>
        event PeerDiscoveredHandler PeerDiscovered;
        /// <summary>
        /// contains the SEConferenceMessage sent by peers
        /// </summary>
        event EventHandler<SEConfMessageArgs> SEConfMessageReceived;

        /// <summary>
        /// Returns the known peer with this id, or a new one if none is stored yet.
        /// </summary>
        IPeer FindOrCreatePeer(Guid id);
        /// <summary>
        /// Same lookup inside an open database transaction, so it commits or rolls back with the
        /// caller's other writes.
        /// </summary>
        IPeer FindOrCreatePeer(IDbTransaction tr, Guid id, IPeer _ref);
        /// <summary>
        /// Creates a peer from a name and description; save decides whether it is persisted at
        /// once.
        /// </summary>
        IPeer CreatePeer(string n, string d, bool save);
        /// <summary>
        /// Creates a peer whose key comes from the given RSA provider.
        /// </summary>
        IPeer CreatePeer(string n, string d, RSACryptoServiceProvider rsaProv);
        /// <summary>
        /// Creates a peer from fully known data, including its public key text.
        /// </summary>
        IPeer CreatePeer(Guid id, string n, string email, string d, string pk);
        /// <summary>
        /// Loads a stored peer by id.
        /// </summary>
        IPeer LoadPeerById(Guid pid);
        /// <summary>
        /// Loads a stored peer by id inside the caller's transaction.
        /// </summary>
        IPeer LoadPeerById(IDbTransaction tr, Guid pid);
        /// <summary>
        /// Loads a stored peer by its name.
        /// </summary>
        IPeer LoadPeerByName(string n);
        /// <summary>
        /// Returns the known peers.
        /// </summary>
        List<IPeer> GetKnownPeers();
        /// <summary>
        /// allPeers widens the result beyond the default set returned by the overload without a
        /// flag.
        /// </summary>
        List<IPeer> GetKnownPeers(bool allPeers);
        /// <summary>
        /// Returns whether a peer with this id is stored locally.
        /// </summary>
        bool IsKnownPeer(Guid pid);
        /// <summary>
        /// Returns the number of groups the peer belongs to.
        /// </summary>
        int BelongsToGroups(Guid pid);
        /// <param name="sid">signature of the group</param>
        /// <param name="pat">pattern to match</param>
		void DiscoverPeers(Guid sid, string pat);
        // Save a message into a persistant database
        IInstantMessage StoreInstantMessage(Guid mid, Guid gid, Guid fpid, Guid ptid, Guid confid, string m, DateTime dt);
        /// <summary>
        /// Loads one stored instant message by its id.
        /// </summary>
        IInstantMessage LoadMessageById(Guid mid);

        /// <summary>
        /// for supporting temporary auto certification for temporary computers 
        /// </summary>
        /// <param name="fpid"></param>
        /// <param name="pid"></param>
        /// <param name="step"></param>
        /// <param name="props"></param>
        void ProcessAcceptationRequest(Guid fpid, Guid pid, int step,
            Dictionary<string, object> props);
        /// <summary>
        /// The local peer. There is one primary-key of type AbstractPeer stored in the peer service itself
        /// </summary>
        IPeer Local { get; set; }
    }

    /// <summary>
    /// e carries the failure when the operation did not succeed; creation tells a new peer from a
    /// modified one.
    /// </summary>
    public delegate void PeerCreatedOrModifiedHandler(Exception e, bool creation, IPeer p);
    /// <summary>
    /// when we are in peer chat window : sign for message : incoming or outgoing
    /// </summary>
    /// <param name="e"></param>
    /// <param name="local"></param>
    /// <param name="im"></param>
    public delegate void PeerMessageReceivedHandler(Exception e, bool local, IInstantMessage im);
    /// <summary>
    /// when a peer has been deleted
    /// </summary>
    /// <param name="e"></param>
    public delegate void PeerDeletedHandler(Exception e, bool local, IPeer p, IPeer ac);
    /// <summary>
    /// local tells whether the change started on this computer; ac is the peer that performed it.
    /// </summary>
    public delegate void PeerUndeletedHandler(Exception e, bool local, IPeer p, IPeer ac);
    /// <summary>
    /// ml lists the peers discovered for group sid.
    /// </summary>
    public delegate void PeerDiscoveredHandler(Exception e, bool local, Guid sid, IList ml, Guid pid);

}
