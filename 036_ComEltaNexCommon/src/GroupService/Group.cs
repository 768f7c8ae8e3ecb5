using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;

using SEInterfaces;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.GroupService
{
    /// <summary>
    /// A working group (t_group), persisted through the object space like Document; the work is
    /// done by GroupManager. Key and IV are the group's symmetric key as stored (encrypted with the
    /// password when one is required); Credit holds the clear key followed by the clear IV once
    /// known, RealKey and RealIV read it at the lengths of the group's algorithm (the stored,
    /// encrypted ones are longer).
    /// </summary>
    [Serializable()]
    internal sealed class Group : IGroup
    {
        Guid m_id;
        Guid m_author_id;
        Guid m_modifier_id;
        Guid m_deletor_id;
        string m_name;
        string m_description;
        GroupType m_type;
        GroupCharacteristic m_characteristics;
        string m_password;
        bool m_password_required;
        bool m_access_granted;
        bool m_locked;
        /// <summary>
        /// A new group starts as early; UpdateWith overwrites this with the sender's value.
        /// </summary>
        bool m_early = true;
        byte[] m_key;
        byte[] m_iv;
        DateTime m_date_create;
        DateTime m_date_update;
        DateTime m_date_delete;

        /// <summary>
        /// The clear key is never serialized, so after a load Credit is allocated empty and must be
        /// filled again before RealKey or RealIV hold anything but zeros.
        /// </summary>
        [NonSerialized]
        byte[] m_credit;
        [NonSerialized]
        bool m_am_registered_known;
        [NonSerialized]
        bool? m_am_registered;
        [NonSerialized]
        bool? m_am_revoked;
        [NonSerialized]
        bool? m_am_left;
        [NonSerialized]
        FSEventHelper m_fsEventHelper = null;
        [NonSerialized]
        internal static GroupManager m_manager;

        public Group()
        {
            m_name = Data.NONAME;
            m_description = Data.NODESCRIPTION;
            m_date_create = TimeManager.Now;
            m_date_update = TimeManager.Now;
            // MinInvalid marks "not deleted"; IsDeleted compares against it.
            m_date_delete = TimeManager.MinInvalid;
        }

        public static void AssertState()
        {
            Assert.State(m_manager, "m_manager");
        }

        public Guid Id { get { return m_id; } set { m_id = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public string Description { get { return m_description; } set { m_description = value; } }
        public GroupType Type { get { return m_type; } set { m_type = value; } }
        public GroupCharacteristic Characteristics { get { return m_characteristics; } set { m_characteristics = value; } }
        public string Password { get { return m_password; } set { m_password = value; } }
        public bool PasswordRequired { get { return m_password_required; } set { m_password_required = value; } }
        public bool AccessGranted { get { return m_access_granted; } set { m_access_granted = value; } }
        public bool Locked { get { return m_locked; } set { m_locked = value; } }
        public bool IsEarly { get { return m_early; } set { m_early = value; } }
        public Guid AuthorId { get { return m_author_id; } set { m_author_id = value; } }
        public Guid ModifierId { get { return m_modifier_id; } set { m_modifier_id = value; } }
        public Guid DeletorId { get { return m_deletor_id; } set { m_deletor_id = value; } }
        public DateTime DateCreate { get { return m_date_create; } set { m_date_create = value; } }
        public DateTime DateUpdate { get { return m_date_update; } set { m_date_update = value; } }
        public DateTime DateDelete { get { return m_date_delete; } set { m_date_delete = value; } }

        public bool IsDeleted
        {
            get { return m_date_delete != TimeManager.MinInvalid; }
            // Setting true again stamps the current time again, so DateDelete moves forward.
            set { m_date_delete = value ? TimeManager.Now : TimeManager.MinInvalid; }
        }

        public byte[] Key { get { return m_key; } set { m_key = value; } }
        public byte[] IV { get { return m_iv; } set { m_iv = value; } }

        public byte[] Credit
        {
            get
            {
                // Allocates a zero-filled buffer only when both stored arrays exist, and returns
                // the same array on every call, so bytes the caller writes into it stay. It is
                // null while Key or IV is null. Its length is the stored lengths added, which must
                // cover the algorithm's key size plus block size.
                if (m_credit == null && m_key != null && m_iv != null)
                    m_credit = new byte[m_key.Length + m_iv.Length];
                return m_credit;
            }
        }

        public byte[] RealKey
        {
            get
            {
                byte[] c = Credit;
                if (c == null) return null;
                // Array.Copy throws if Credit is shorter than the key size. With a key size of 32
                // and a block size of 16, the key is Credit[0..31] and the IV is Credit[32..47].
                byte[] k = new byte[GroupManager.SYMALGO_KEY_SIZE];
                Array.Copy(c, 0, k, 0, k.Length);
                return k;
            }
        }

        public byte[] RealIV
        {
            get
            {
                byte[] c = Credit;
                if (c == null) return null;
                byte[] iv = new byte[GroupManager.SYMALGO_BLOCK_SIZE];
                // The IV starts right after the clear key, at offset SYMALGO_KEY_SIZE.
                Array.Copy(c, GroupManager.SYMALGO_KEY_SIZE, iv, 0, iv.Length);
                return iv;
            }
        }

        /// <summary>
        /// A new key and IV of the group's algorithm, in clear (the caller copies them to Credit
        /// and encrypts them with the password when one is required).
        /// </summary>
        internal void GenerateKey()
        {
            // SymmetricAlgorithm.Create returns null for a name it does not know, and the next
            // line would then throw.
            SymmetricAlgorithm sa = SymmetricAlgorithm.Create(GroupManager.SYMALGO_NAME);
            sa.GenerateKey();
            sa.GenerateIV();
            m_key = sa.Key;
            m_iv = sa.IV;
            // Drops any clear key of the previous key, so the next Credit read allocates a fresh
            // buffer sized to the new arrays.
            m_credit = null;
        }

        /// <summary>
        /// Takes the shared data of the same group received from another peer.
        /// </summary>
        internal void UpdateWith(IGroup g)
        {
            // Id, modifier, deletor, delete date, characteristics, access, lock and the cached
            // local-peer states are kept from this copy.
            m_name = g.Name;
            m_description = g.Description;
            m_type = g.Type;
            m_password = g.Password;
            m_password_required = g.PasswordRequired;
            m_key = g.Key;
            m_iv = g.IV;
            // The key may have changed, so the old clear key is dropped.
            m_credit = null;
            m_author_id = g.AuthorId;
            m_date_create = g.DateCreate;
            m_date_update = g.DateUpdate;
            m_early = g.IsEarly;
        }

        /// <summary>
        /// Creates a peer record when the id is unknown, so an author is returned even for a peer
        /// never seen.
        /// </summary>
        public IPeer Author { get { AssertState(); return PeerServiceSingleton.Get().FindOrCreatePeer(m_author_id); } }
        public IPeer Modifier { get { AssertState(); return PeerServiceSingleton.Get().FindOrCreatePeer(m_modifier_id); } }
        public IGroup MyGroup { get { return this; } }
        public IFolder RootFolder { get { AssertState(); return m_manager.GetRootFolder(m_id); } }

        public List<IFSObject> DeletedObject
        {
            get
            {
                IFolder root = RootFolder;
                // A group without a root folder reports no deleted objects instead of failing.
                return root == null ? new List<IFSObject>() : root.DeletedObject;
            }
        }

        /// <summary>
        /// Whether the local peer has left the group: as set (the server's copy of a client's group),
        /// else read from the group service.
        /// </summary>
        public bool AmLeft
        {
            get
            {
                // Once set, the group service is never asked again; while unset, it is asked on
                // every read.
                if (m_am_left != null)
                    return m_am_left.Value;
                AssertState();
                return m_manager.IsLeft(m_id, Data.PeerId);
            }
            set { m_am_left = value; }
        }
        /// <summary>
        /// The local peer's registration, read once from the group service and then kept as the
        /// group service sets it.
        /// </summary>
        public bool? AmRegistered
        {
            get
            {
                // Asks the group service at most once per loaded object; a later change in the
                // service is not seen unless the setter is called.
                if (!m_am_registered_known)
                {
                    AssertState();
                    m_am_registered = m_manager.IsRegistered(m_id, Data.PeerId);
                    m_am_registered_known = true;
                }
                return m_am_registered;
            }
            set
            {
                m_am_registered = value;
                m_am_registered_known = true;
            }
        }

        public bool AmRevoked
        {
            get
            {
                // Cached after the first read, unlike AmLeft.
                if (m_am_revoked == null)
                    m_am_revoked = IsRevoked(Data.PeerId);
                return m_am_revoked.Value;
            }
            set { m_am_revoked = value; }
        }
        public bool HasModerator { get { return GetModerator() != null; } }

        public string ToolTip
        {
            get { return String.IsNullOrEmpty(m_description) ? m_name : m_name + "\n" + m_description; }
        }

        public string FullPath { get { return m_name; } }
        public string SEFullPath { get { return "se://" + m_name; } }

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
            m_manager.Undelete(m_id, Data.PeerId);
        }

        public void Destroy()
        {
            AssertState();
            m_manager.Destroy(m_id);
        }

        public void DeletePeerLocally(Guid peerId, bool logical)
        {
            AssertState();
            m_manager.DeletePeerLocally(m_id, peerId, logical);
        }

        public void GetPeers(IList l)
        {
            AssertState();
            List<IPeer> peers = new List<IPeer>();
            // The peers are appended to l, which is not cleared first.
            m_manager.GetPeersOfGroup(null, peers, m_id);
            foreach (IPeer p in peers)
                l.Add(p);
        }

        public void GetLeavedPeers(IList l)
        {
            AssertState();
            m_manager.GetLeavedPeersOfGroup(l, this);
        }

        public void GetRevokedPeers(IList l)
        {
            AssertState();
            m_manager.GetRevokedPeersOfGroup(l, this);
        }

        public IPeer GetModerator()
        {
            AssertState();
            return m_manager.GetModerator(m_id);
        }

        public void SetModerator(IPeer p)
        {
            AssertState();
            // The local peer is passed as the one making the change; a null p throws here.
            m_manager.SetModerator(null, m_id, p.Id, Data.PeerId);
        }

        public string GetPeerToolTips(IPeer p)
        {
            return IsModerator(p) ? p.Name + " (" + Localization.LocalizedString.Get("moderator") + ")" : p.Name;
        }

        public bool IsMember(IPeer p) { AssertState(); return m_manager.IsInGroup(m_id, p.Id); }
        public bool IsModerator(IPeer p) { return IsModerator(p.Id); }
        public bool IsModerator(Guid pid) { AssertState(); return m_manager.IsModerator(m_id, pid); }
        public bool IsDelegate(IPeer p) { AssertState(); return m_manager.IsDelegate(m_id, p.Id); }
        public bool IsDeletedMember(IPeer p) { AssertState(); return m_manager.IsDeletedInGroup(null, m_id, p.Id); }
        public bool? IsRegistered(Guid pid) { AssertState(); return m_manager.IsRegistered(m_id, pid); }
        public bool IsRevoked(Guid pid) { AssertState(); return m_manager.IsRevoked(null, m_id, pid); }

        public void ConfirmRegistration(bool accepted)
        {
            AssertState();
            // The security arguments are built from this group and the same answer that is sent.
            m_manager.GroupRegistration(m_id, Data.PeerId, accepted, m_manager.CreateRegistrationSecurityArgs(this, accepted));
        }

        public void Join(IPeer p, string message, bool withoutPassword)
        {
            AssertState();
            m_manager.Join(m_id, p, PeerServiceSingleton.Get().Local, message, true);
        }

        public void Leave(IPeer p, string message)
        {
            AssertState();
            // Each call gets a new Guid, so two calls never share an id.
            m_manager.Leave(m_id, p.Id, message, Guid.NewGuid());
        }

        public void Revoke(IPeer p, string message)
        {
            AssertState();
            m_manager.Revoke(m_id, p.Id, Data.PeerId, message, Guid.NewGuid());
        }

        public void Unrevoke(IPeer p, string message)
        {
            AssertState();
            m_manager.Unrevoke(m_id, p, Data.PeerId, message, Guid.NewGuid());
        }

        public void AskForAction(IPeer p, Guid confId, GroupAction action, string message)
        {
            AssertState();
            m_manager.AskForAction(m_id, confId, p, action, message);
        }

        public void AskForActionForPeer(Guid pid, Guid confId, GroupAction action, Dictionary<string, object> parameters)
        {
            AssertState();
            m_manager.AskForActionForPeer(pid, m_id, confId, action, parameters);
        }

        public void SendMessage(string message)
        {
            AssertState();
            m_manager.SendMessage(m_id, Data.PeerId, message, Guid.NewGuid());
        }

        public void SendMessageForConf(Guid confid, string message)
        {
            AssertState();
            m_manager.SendMessageForConf(m_id, Data.PeerId, confid, message, Guid.NewGuid());
        }

        public void FindDelegations(IList l)
        {
            AssertState();
            m_manager.FindDelegation(l, m_id);
        }

        public void SetDelegation(IPeer p, DateTime begin, DateTime end, string comment)
        {
            AssertState();
            // Each delegation gets a new id; the peer, period and comment are passed as given.
            m_manager.SetDelegation(m_id, Guid.NewGuid(), p.Id, begin, end, comment);
        }

        public void RemoveDelegation(DateTime dt)
        {
            AssertState();
            m_manager.RemoveDelegation(m_id, dt);
        }

        public void SavePermission2(List<Permission> lstCustomPerm, Permission newDefaultPerm, SavePermissionContext savePermContext)
        {
            IFolder root = RootFolder;
            // With no root folder, nothing is saved and no error is raised.
            if (root != null)
                root.SavePermission2(lstCustomPerm, newDefaultPerm, savePermContext);
        }

        private FSEventHelper GetEventHelper()
        {
            // Created lazily because the field is null after deserialization. If two threads race,
            // only the first helper is stored and both return it.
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

        public override string ToString()
        {
            return m_name;
        }
    }
}
