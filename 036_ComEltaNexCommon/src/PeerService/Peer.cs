using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using SEInterfaces;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.SEConference;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.PeerService
{
    /// <summary>
    /// A peer of the workspace (t_peer), persisted through the object space like Document; the
    /// work is done by PeerManager.
    /// </summary>
    [Serializable()]
    internal sealed class Peer : IPeer
    {
        Guid m_id;
        string m_name;
        string m_description;
        string m_email;
        string m_public_key;
        string m_properties;
        bool m_temp_certif;
        bool m_early = true;
        DateTime m_date_create;
        DateTime m_date_update;
        DateTime m_date_delete;
        bool m_has_picture;
        /// <summary>
        /// The avatar bytes are not serialized; HasPicture is, and tells whether
        /// PeerManager.LoadPicture has something to load.
        /// </summary>
        [NonSerialized]
        byte[] m_picture;
        PeerCharacteristic m_characteristics;

        /// <summary>
        /// Online state is not serialized, so a loaded peer reads as offline until it is set.
        /// </summary>
        [NonSerialized]
        bool m_online;
        [NonSerialized]
        FSEventHelper m_fsEventHelper = null;
        [NonSerialized]
        internal static PeerManager m_manager;

        public Peer()
        {
            m_name = Data.NONAME;
            m_description = Data.NODESCRIPTION;
            m_date_create = TimeManager.Now;
            m_date_update = TimeManager.Now;
            m_date_delete = TimeManager.MinInvalid;
        }

        public static void AssertState()
        {
            Assert.State(m_manager, "m_manager");
        }

        public Guid Id { get { return m_id; } set { m_id = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public string Description { get { return m_description; } set { m_description = value; } }
        public string Email { get { return m_email; } set { m_email = value; } }
        public string PublicKey { get { return m_public_key; } set { m_public_key = value; } }
        public string Properties { get { return m_properties; } set { m_properties = value; } }
        public bool TempCertif { get { return m_temp_certif; } set { m_temp_certif = value; } }
        public bool IsEarly { get { return m_early; } set { m_early = value; } }
        public DateTime DateCreate { get { return m_date_create; } set { m_date_create = value; } }
        public DateTime DateUpdate { get { return m_date_update; } set { m_date_update = value; } }
        public DateTime DateDelete { get { return m_date_delete; } set { m_date_delete = value; } }
        public bool IsDeleted
        {
            get { return m_date_delete != TimeManager.MinInvalid; }
            set { m_date_delete = value ? TimeManager.Now : TimeManager.MinInvalid; }
        }
        public PeerCharacteristic Characteristics { get { return m_characteristics; } set { m_characteristics = value; } }
        public bool IsOnline { get { return m_online; } set { m_online = value; } }

        /// <summary>
        /// The avatar, loaded by PeerManager.LoadPicture from the content store.
        /// </summary>
        public byte[] Picture { get { return m_picture; } set { m_picture = value; } }
        public bool HasPicture { get { return m_has_picture; } set { m_has_picture = value; } }
        /// <summary>
        /// Set on a peer read back from a saved profile file (043 UserLogic.RestoreProfile).
        /// </summary>
        internal bool IsRestoring { get; set; }

        public bool IsCertified
        {
            // Certified means the TRUSTED_PEER bit is set, whatever other bits are present.
            get { return (m_characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER; }
        }

        public string ToolTip
        {
            get { return String.IsNullOrEmpty(m_description) ? m_name : m_name + "\n" + m_description; }
        }

        public void Online()
        {
            AssertState();
            m_manager.Online(m_id);
        }

        public void Offline()
        {
            AssertState();
            m_manager.Offline(m_id);
        }

        public void CommitChanges()
        {
            AssertState();
            m_manager.CommitChanges(this);
        }

        public void CommitLocally()
        {
            AssertState();
            m_manager.CommitLocally(this);
        }

        public void SendMessage(string message)
        {
            AssertState();
            // Guid.Empty as the conference id sends a message outside any conference;
            // SendMessageForConf passes a real one.
            m_manager.SendMessage(Data.PeerId, m_manager.Local, m_id, Guid.Empty, message, Guid.NewGuid());
        }

        public void SendMessage(Guid confid, List<IPeer> peers, SEConfMessage message)
        {
            AssertState();
            m_manager.SendMessage(m_id, confid, peers, message);
        }

        public void SendMessageForConf(Guid confid, string message)
        {
            AssertState();
            m_manager.SendMessage(Data.PeerId, m_manager.Local, m_id, confid, message, Guid.NewGuid());
        }

        public void FindReceivedMessages(List<IInstantMessage> l)
        {
            AssertState();
            m_manager.FindReceivedMessages(l, m_id);
        }

        public void FindSentMessages(List<IInstantMessage> l)
        {
            AssertState();
            m_manager.FindSentMessages(l, m_id);
        }

        public void Delete()
        {
            AssertState();
            m_manager.Delete(m_id, Data.PeerId);
        }

        public void DeleteLocally()
        {
            AssertState();
            m_manager.DeleteLocally(m_id, Data.PeerId);
        }

        public void Undelete()
        {
            AssertState();
            m_manager.Undelete(null, m_id, Data.PeerId);
        }

        /// <summary>
        /// Asks the peers of this peer's groups to send again everything they hold for it.
        /// </summary>
        public void AskFullSync()
        {
            AssertState();
            // The restauration entry is created before the request and is passed with it.
            IRestaurationEntry re = RestaurationManager.Get().CreateRestaurationEntry(m_id, 0);
            m_manager.AskFullSync(this, re, PeerManager.CreateSignForDescribe(this));
        }

        public bool CheckCertification()
        {
            PeerCertification pc = PeerCertificationManager.LoadPeerCertif(m_id);
            // Needs both a stored certificate and a match between its email and this peer's
            // current email; a changed email fails the check.
            return pc != null && pc.CompareEmailTo(m_id, m_email);
        }

        public bool AskForCertification()
        {
            return CheckCertification();
        }

        /// <summary>
        /// Step 2 of the description exchange: this peer is asked to accept the local peer.
        /// </summary>
        public void SendAcceptationRequest(string msg)
        {
            AssertState();
            IPeer local = m_manager.Local;
            Dictionary<string, object> props = new Dictionary<string, object>();
            props["peer"] = local;
            // These are the characteristics held locally for the target peer, sent as an int.
            props["characteristic"] = (int)m_characteristics;
            props["sign"] = PeerManager.CreateSignForDescribe(local);
            props["msg"] = msg;
            // Step 2 goes to this peer through the relay.
            m_manager.DescribePeerOnRelay(m_id, 2, props);
        }

        /// <summary>
        /// Step 3 of the description exchange: the answer to this peer's request.
        /// </summary>
        public void SendAcceptationResponse(bool ok, bool forced)
        {
            AssertState();
            if (ok)
            {
                m_characteristics |= PeerCharacteristic.TRUSTED_PEER;
                CommitLocally();
            }
            IPeer local = m_manager.Local;
            Dictionary<string, object> props = new Dictionary<string, object>();
            props["peer"] = local;
            props["accept"] = ok;
            props["forced"] = forced;
            props["sign"] = PeerManager.CreateSignForDescribe(local);
            m_manager.DescribePeerOnRelay(m_id, 3, props);
        }

        private FSEventHelper GetEventHelper()
        {
            // Same lazy creation as in Group: null after deserialization, and the first stored
            // helper wins a race.
            if (m_fsEventHelper == null)
                Interlocked.CompareExchange(ref m_fsEventHelper, new FSEventHelper(), null);
            return m_fsEventHelper;
        }

        public event FSChangedHandler FSChanged
        {
            add { GetEventHelper().FSChanged += value; }
            remove { GetEventHelper().FSChanged -= value; }
        }

        public void OnFSChanged(FSChangedArgs args)
        {
            GetEventHelper().OnFSChanged(this, args);
        }

        public bool Equals(IPeer other)
        {
            // Peers are equal by id alone, so two copies of the same peer with different names or
            // keys compare equal; GetHashCode uses the same id.
            return other != null && other.Id == m_id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IPeer);
        }

        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}
