using System;
using System.Collections.Generic;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.SEConference;
using System.Windows.Forms;
using SEInterfaces;
using SEInterfaces.Remotable;

namespace Com.EltaNex.Common.PeerService
{
    // BEGIN_LINT_OK
    /// <summary>
    /// Represents a component which allows duplication over the net
    /// of the files.
    /// It has Port, NatVirtualService values used for communication over the net.
    /// The Database component is used to commit modifications into a persistent database.
    /// PRIMARY KEY : ( PeerID )
    /// </summary>
    public interface IPeer : IFSChangable, IEquatable<IPeer>
    {
        /// <summary>
        /// Contact address of the peer, stored alongside its name and public key.
        /// </summary>
        string Email { get; set; }
        // Comment on the AbstractPeer
        string Description { get; set; }
        // The public key of this peer
        string PublicKey { get; set; }
        // If True, it is a type 2 certificate (Certified a local computer
        bool TempCertif { get; set; }
        // When the peer registered
        DateTime DateCreate { get; }
        /// <summary>
        /// Date of the last modification of the peer record.
        /// </summary>
        DateTime DateUpdate { get; }
        /// <summary>
        /// Date the peer was locally deleted; only meaningful when the peer is marked deleted.
        /// </summary>
        DateTime DateDelete { get; }
        // avatar
        byte[] Picture { get; set; }
        // is currently online
        bool IsOnline { get; set; }
        // is Certified
        bool IsCertified { get; }
        /// <summary>
        /// Free-form property text kept with the peer record.
        /// </summary>
        string Properties { get; set; }
        /// <summary>
        /// Accreditation state as a flags value, so several bits such as Accepted and Certified can
        /// be set together.
        /// </summary>
        PeerCharacteristic Characteristics { get; set; }
        string ToolTip { get; }

        /// <summary>
        /// Marks the peer reachable; pairs with the PeerOnline event of the peer service.
        /// </summary>
        void Online();
        /// <summary>
        /// Marks the peer unreachable; pairs with the PeerOffline event of the peer service.
        /// </summary>
        void Offline();
        // Send modifications to the Binding service to update database.
        void CommitChanges();
        // commit locally (for security reasons)
        void CommitLocally();

        /// <summary>
        /// Send to the remote peer, a messaage
        /// </summary>
        /// <param name="message"></param>
		void SendMessage(string message);

        /// <summary>
        /// Send to the remote peer, a SEConf Message
        /// </summary>
        /// <param name="message"></param>
        void SendMessage(Guid confid, List<IPeer> peers, SEConfMessage message);

        /// <summary>
        /// Send a message to a conference (in peer chat)
        /// </summary>
        /// <param name="confid"></param>
        /// <param name="message"></param>
		void SendMessageForConf(Guid confid, string message);
        /// <summary>
        /// reads "received" instant messages for a peer
        /// </summary>
        /// <param name="l"></param>
        void FindReceivedMessages(List<IInstantMessage> l);
        /// <summary>
        /// reads "sent" instant messages for a peer
        /// </summary>
        /// <param name="l"></param>
        void FindSentMessages(List<IInstantMessage> l);

        /// <summary>
        /// Local Delete of a Peer from my Relational Database.
        /// The Peer-offline event is raised and the fields characteristics.deleted is set to true.
        /// </summary>
        void Delete();
        /// <summary>
        /// Deletes the peer from the local database only, unlike Delete.
        /// </summary>
        void DeleteLocally();
        /// <summary>
        /// Reverses Delete; listeners are told through the PeerUndeleted event.
        /// </summary>
        void Undelete();

        /// <summary>
        /// asks the peer a full synchronization for all its groups
        /// </summary>
        void AskFullSync();

        /// <summary>
        /// Returns whether the peer currently holds a certification.
        /// </summary>
        bool CheckCertification();
        /// <summary>
        /// Requests certification from the peer and returns whether the request could be made.
        /// </summary>
        bool AskForCertification();

        /// <summary>
        /// send accreditation message
        /// </summary>
        /// <param name="msg"></param>
        void SendAcceptationRequest(string msg);
        /// <summary>
        /// Send response to accreditation message
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="forced">if true, local peer is no longer an accredited peer. Forcing closure of trust...
        /// the accreditation process need to be triggered again.</param>
        void SendAcceptationResponse(bool ok, bool forced);
    }
    // END_LINT_OK
}
