using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Threading;

using DWORD = System.UInt32;
using DWORD64 = System.UInt64;
using LONGLONG = System.Int64;

using SEInterfaces;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.CalneDex.SEConference;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.FileTransfer;

namespace Com.EltaNex.Common.PeerService
{
	/// <summary>
	/// Service for peers and instant messages. It also serves as the storage trigger for Peer
	/// objects.
	/// </summary>
	[Virtualize]
	internal class PeerManager : SEService, IPeerService, IVirtualSpaceEntityTriggers
	{
		private readonly IObjectService m_os;
		private IFileTransferService m_fts = null;
		public System.Guid m_id;
		private IPeer m_local = null;
		private IRedoLogService m_rls;
		private IVirtualSpaceService m_vss;
		/// <summary>
		/// Key of the config entry that holds the local peer id.
		/// </summary>
		private static readonly Guid LOCAL_PEER_ID = new Guid("{40FD1382-326A-4F4F-9A8F-F62F2516B436}");
		/// <summary>
		/// Prefix of dictionary items; the peer id is appended to form the key.
		/// </summary>
		private const string MSG_ACCEPT_REQ = "ACCEPT_REQ_MSG";

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public PeerManager()
		{
			try
			{
				m_os = ObjectServiceSingleton.Get();

				// init singleton object
				Peer.m_manager = this;
				
				// add static object to cache
				m_os.AddObjectToCache(this.GetType(), m_id, this);
				
				// Registper Interceptor on Peer class				
				m_os.RegisterInterceptor(typeof(Peer));
				m_os.RegisterInterceptor(typeof(InstantMessage));
				
				// register triggers
				m_os.RegisterTriggers(typeof(Peer), this);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(string.Format("cr_pm: {0}", e));
				// Rethrow keeps the original stack after the trace.
				throw;
			}
		}
		
		/// <summary>
		/// Verify that the internal state of th class is valid.
		/// </summary>
		/// <exception cref="InvalidOperationException">Internal state is invalid.</exception>
		public void AssertState()
		{
			Assert.State(m_vss, "m_vss");
			Assert.State(m_os, "m_object_service");
			Assert.State(m_rls, "m_rls");
			
			// no need for this assert
			if (m_fts == null) 
			{ 
				// Double-checked creation, so only one thread fetches the file transfer service.
				lock (this) 
				{ 
					if (m_fts == null) 
						m_fts = FileTransferServiceSingleton.Get(); 
				};
			}
		}

        /// <summary>
        /// Init the manager of peers.
        /// </summary>
        /// <exception cref="InvalidOperationException">Manager is already initialized.</exception>
        /// <exception cref="ArgumentException">Recovery log manager is not valid.</exception>
        /// <exception cref="ArgumentNullException">Recovery log manager is null.</exception>
        public void Init()
        {
        	// Must run before any method that calls AssertState; until then m_vss and m_rls are
        	// null.
        	m_vss = VirtualSpaceServiceSingleton.Get();
        	m_rls = m_vss.RedoLogService;
        	
        	// Load Local Peer Information
			LoadLocalPeerInformation();
			
			// Register handle to peer events
			PeerMonitor.PeerStateChanged += new EventHandler<PeerStateEventArgs>(PeerMonitor_PeerStateChanged);
			// Handlers are attached after the local peer is loaded, so they can use m_local and
			// Data.PeerId.
			m_vss.PeersFound += new EventHandler<SearchResultEventArgs>(m_vss_PeersFound);
        }
		#region Peer Creation/Loading/Finding
		
		/// <summary>
		/// Create a standard peer with a new id.
		/// </summary>
		/// <param name="n">Peer's name.</param>
		/// <param name="d">Peer's description.</param>
		/// <param name="rsaProv">Peer's RSA Provider.</param>
		/// <exception cref="InvalidOperationException">Internal state is invalid.</exception>
		/// <exception cref="ArgumentNullException">One of the parameter is null.</exception>
		/// <exception cref="FileTransferException">Image is too heavy for database or is invalid.</exception>
		/// <exception cref="FSObjectOperationForbiddenException">IPeer associated need something to be saved later.</exception>
		public IPeer CreatePeer(string n, string d, RSACryptoServiceProvider rsaProv)
		{
			// Validity checks
			Assert.String(n, "n");
			Assert.String(d, "d");
			AssertState();
						
			// make sequence
			System.Guid sid = System.Guid.NewGuid();
			
			// create the database object
			Peer p;

			Assert.Create(p = m_os.Create(typeof(Peer), sid) as Peer);
			
			lock (p)
			{
				p.IsEarly = false;
                p.Name = n;
                p.Description = d;
                p.DateCreate = TimeManager.Now;
                p.DateUpdate = TimeManager.Now;

				Console.Out.WriteLine("Generate Private and Public Key pair");
				// Properties holds the full key XML, private parameters included.
				// CreateSignForDescribe needs it to sign.
				p.Properties = rsaProv.ToXmlString(true);
				
				Console.Out.WriteLine("Extract Public Key");
				p.PublicKey = rsaProv.ToXmlString(false);
				
				// save peer in database
				m_os.Save(p);
				
				// Only trusted peers and the local peer are registered with their keys.
				if ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER 
					|| p.Id == Data.PeerId)
					Data.AddKnownPeerID(p.Id, p.PublicKey, p.Properties);
			}
			
			return p;
		}
		
		
		/// <summary>
		/// Create a standard peer with a new id.
		/// </summary>
		/// <param name="n">Peer's name.</param>
		/// <param name="d">Peer's description.</param>
		/// <exception cref="InvalidOperationException">Internal state is invalid.</exception>
		/// <exception cref="ArgumentNullException">One of the parameter is null.</exception>
		public IPeer CreatePeer(string n, string d, bool save)
		{
			// Validity checks
			Assert.String(n, "n");
			Assert.String(d, "d");
			Assert.State(m_os, "os");
			
			// create associated object in database
			Peer p;
			Assert.Create(p = m_os.Create(typeof(Peer), Guid.NewGuid()) as Peer);
			
			lock (p)
			{
				p.IsEarly = false;
				p.Name = n;
				p.Description = d;
				p.DateCreate = TimeManager.Now;
				p.DateUpdate = TimeManager.Now;
				
				// Génération de la clé privée et de la clé publique
			    RSACryptoServiceProvider rsaProv = new RSACryptoServiceProvider();
			    Console.Out.WriteLine("Generate Private and Public Key pair");
				p.Properties = rsaProv.ToXmlString(true);
				
				// Récupération de la clé publique
				Console.Out.WriteLine("Extract Public Key");
				p.PublicKey = rsaProv.ToXmlString(false);

				// With save false the peer is neither stored nor registered as known.
				if (save)
				{
					// Enregistrement en base
					m_os.Save(p);
					
					// Add peer to known peers
					if ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER 
						|| p.Id == Data.PeerId)
						Data.AddKnownPeerID(p.Id, p.PublicKey, p.Properties);
				}
			}
			
			return p;
		}
		
		public IPeer CreatePeer(System.Guid pid, string n, string d, string pk)
		{
			// An empty id, key or name throws. A null description is accepted.
			if (pid == System.Guid.Empty || string.IsNullOrEmpty(pk) || string.IsNullOrEmpty(n))
				throw new ArgumentNullException();
			
			// validity check
			AssertState();

			Peer p;
			bool created = false;
			// An existing peer is reused: name, description and key are overwritten, and creation
			// dates are set only for a new peer.
			p = LoadPeerById(pid) as Peer;
			
			if (p == null)
			{
				p = m_os.Create(typeof(Peer), pid) as Peer;
				created = true;
			}
			
			lock(p)
			{
                p.Name = n;
                p.Description = d;
				if (created)
				{
					p.DateCreate = TimeManager.Now;
					p.DateUpdate = TimeManager.Now;
				}
				p.PublicKey = pk;
			}
			// This overload does not save the peer and does not register it as known.
			return p;
		}
		
		/// <summary>
		/// As CreatePeer(pid, n, d, pk), with the peer's e-mail.
		/// </summary>
		public IPeer CreatePeer(System.Guid pid, string n, string email, string d, string pk)
		{
			IPeer p = CreatePeer(pid, n, d, pk);
			if (p != null)
				p.Email = email;
			return p;
		}

		/// <summary>
		/// A step of the description exchange that came through the meeting point (a contact
		/// request of fpid for pid): run as if fpid had sent it.
		/// </summary>
		public void ProcessAcceptationRequest(Guid fpid, Guid pid, int step, Dictionary<string, object> props)
		{
			// Only requests addressed to the local peer are handled. The header is set so
			// DescribePeer sees fpid as the sender.
			if (pid != Data.PeerId)
				return;
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), Guid.Empty, fpid, pid, TimeManager.Now);
			DescribePeer(fpid, step, props);
		}

		/// <summary>
		/// Find or create a peer.
		/// </summary>
		/// <param name="id">Peer identifier.</param>
		/// <exception cref="InvalidOperationException">Class state is invalid.</exception>
		/// <exception cref="DatabaseOperationException">Search operation failed.</exception>
		/// <exception cref="ArgumentException">Peer id is empty.</exception>
		public IPeer FindOrCreatePeer(System.Guid id)
		{
			return FindOrCreatePeer(null, id, null);
		}

		/// <summary>
		/// Find or create a peer.
		/// </summary>
		/// <param name="id">Peer identifier.</param>
		/// <param name="_ref">Reference peer.</param>
		/// <exception cref="DatabaseOperationException">Search operation failed.</exception>
		/// <exception cref="ArgumentException">Peer id is empty.</exception>
		public IPeer FindOrCreatePeer(IDbTransaction tr, System.Guid id, IPeer _ref)
		{
			Assert.State(m_os, "m_object_service");
			
			IPeer p = m_os.FindOrCreate(tr, typeof(Peer), id, _ref) as IPeer;
			// Keys are registered only when a reference peer is given. The single-argument
			// overload never registers.
			if (p != null && _ref != null 
				&& ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER 
					|| p.Id == Data.PeerId))
				Data.AddKnownPeerID(p.Id, p.PublicKey, p.Properties);
			return p;
		}
		
		/// <summary>
		/// Load a peer.
		/// </summary>
		/// <exception cref="InvalidOperationException">Manager is not initialized yet.</exception>
		/// <exception cref="ArgumentNullException">pid is null.</exception>
		/// <exception cref="ArgumentException">Transaction is empty.</exception>
		/// <exception cref="DatabaseOperationException">Operation failed.</exception>
		public IPeer LoadPeerById(System.Guid id)
		{
			return LoadPeerById(null, id);
		}

		/// <summary>
		/// Load a peer.
		/// </summary>
		/// <param name="tr">Transaction.</param>
		/// <param name="pid">Peer id.</param>
		/// <exception cref="InvalidOperationException">Manager is not initialized yet.</exception>
		/// <exception cref="ArgumentNullException">pid is null.</exception>
		/// <exception cref="ArgumentException">Transaction is empty.</exception>
		/// <exception cref="DatabaseOperationException">Operation failed.</exception>
		public IPeer LoadPeerById(IDbTransaction tr, System.Guid pid)
		{
			Assert.State(m_os, "m_object_service");
			
			return m_os.Load(tr, typeof(Peer), pid) as IPeer;
		}
		
        /// <summary>
        /// Load a message.
        /// </summary>
        /// <exception cref="ArgumentNullException">Mid is null.</exception>
        /// <exception cref="DatabaseOperationException">Operation failed.</exception>
        public IInstantMessage LoadMessageById(System.Guid mid)
        {
            Assert.State(m_os, "m_object_service");

            IInstantMessage im = m_os.Load(typeof(InstantMessage), mid) as IInstantMessage;
            
            return im;
        }
		
        /// <summary>
        /// Load peer by its name.
        /// </summary>
        /// <param name="n">The name of the peer.</param>
        /// <returns>The peer with this name if such a peer exists, otherwise null.</returns>
        /// <exception cref="InvalidOperationException">Manager not initialized.</exception>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        /// <exception cref="ArgumentException">Name is empty.</exception>
        public IPeer LoadPeerByName(string n)
        {
            DbDataReader dataReader = null;
            IPeer p = null;

            Assert.Argument(n, "n");
            AssertState();

            try
            {
                Guid pid = Guid.Empty;
                // Only rows whose date_delete holds TimeManager.MinInvalid match. If several share
                // the name, the first row read wins.
                using (dataReader = DbManager.ExecuteReader(null,
                    "SELECT pk_peer_id FROM t_peer WHERE name=@n AND date_delete=@deleted",
                    DbManager.GetDbParameter("@n", n),
                    DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)))
                {
                    if (dataReader.Read())
                    {
                        DbManager.AssertDbNull(dataReader, 0);
                        pid = dataReader.GetGuid(0); // read the peer identifier
                        dataReader.Close();
                    }
                }
                dataReader = null;

                // An empty id means no row matched, so null is returned.
                if (pid != Guid.Empty)
                    p = this.LoadPeerById(pid);
            }
            catch
            {
                // Closes the reader if the query failed before the using block disposed it.
                if (dataReader != null && !dataReader.IsClosed)
                    dataReader.Close();
                throw;
            }

            return p;
        }

        /// <summary>
        /// Tell whether a peer is known, by the peer monitor or in database.
        /// </summary>
        /// <param name="pid">The identifier of the peer.</param>
        /// <returns>true if the peer is known, otherwise false.</returns>
        public bool IsKnownPeer(System.Guid pid)
        {
            Assert.State(m_os, "m_object_service");

            bool known = PeerMonitor.IsKnown(pid);
            if (!known)
            {
                List<IPeer> found = new List<IPeer>();
                m_os.FindObjects(found, null, typeof(Peer), false, true, false, new string[]{"pk_peer_id = @pid"}, new object[]{pid});
                // The stored lookup counts as known only for exactly one row.
                known = found.Count == 1;
            }
            return known;
        }
        
		#endregion
		#region Peer Discovery
		/// <exception cref="InvalidOperationException">Internal state is not valid.</exception>
		/// <exception cref="DatabaseOperationException">Failed to access persistent data.</exception>
		public List<IPeer> GetKnownPeers(bool allPeers)
		{
			Assert.State(m_os, "m_object_service");
			
			List<IPeer> peersTmp = new List<IPeer>();
			// Peers come back ordered by name.
			m_os.FindObjects(peersTmp, null, typeof(Peer), new string[]{"name"},false, false, true, null, null);

			List<IPeer> peers = new List<IPeer>();
			foreach (IPeer peer in peersTmp)
			{
                if (!allPeers)
                {
                    // Unless allPeers is set, peers flagged unknown, unwanted or declined are left
                    // out.
                    if ((peer.Characteristics & PeerCharacteristic.AN_UNKNOWN_PEER) == PeerCharacteristic.AN_UNKNOWN_PEER)
                    {
                        continue;
                    }

                    if ((peer.Characteristics & PeerCharacteristic.AN_UNWANTED_PEER) == PeerCharacteristic.AN_UNWANTED_PEER)
                    {
                        continue;
                    }

                    if ((peer.Characteristics & PeerCharacteristic.A_DECLINED_PEER) == PeerCharacteristic.A_DECLINED_PEER)
                    {
                        continue;
                    }
                }
                peers.Add(peer);
			}
			return peers;
		}

        /// <summary>
        /// Known well known peers.
        /// </summary>
        /// <returns>The well known peers.</returns>
        /// <exception cref="InvalidOperationException">Internal state is not valid.</exception>
        /// <exception cref="DatabaseOperationException">Failed to access persistent data.</exception>
        public List<IPeer> GetKnownPeers()
        {
            return GetKnownPeers(false);
        }
		
		/// <summary>
		/// Return, for a peer, the number of groups it belongs to.
		/// </summary>
		/// <param name="pid">The identifier of the peer.</param>
		/// <returns>The number of groups of the peer.</returns>
		/// <exception cref="InvalidOperationException">Internal state is not valid.</exception>
		/// <exception cref="DatabaseOperationException">An exception is thrown while acessing database.</exception>
		public int BelongsToGroups(System.Guid pid)
		{
			int nbGroups = 0;
			
			// validity checks
			AssertState();
			
			DbDataReader dataReader = null;
		
			try
			{	
				// Counts memberships that are neither revoked nor left, in groups not deleted,
				// whose link is live or has no delete date.
				using(dataReader = DbManager.ExecuteReader(null, 
					"SELECT count(*) FROM t_group INNER JOIN t_peer2group ON t_group.pk_group_id =t_peer2group.fk_group_id WHERE fk_peer_id=@pid AND revoked=0 AND leaved=0 AND t_group.date_delete=@deleted AND (date_delete2 IS NULL OR date_delete2=@deleted2)", 					
					DbManager.GetDbParameter("@pid", pid), 
					DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid),
					DbManager.GetDbParameter("@deleted2", TimeManager.MinInvalid)))
				{
					if (dataReader.Read())
					{
						nbGroups = dataReader.GetInt32(0);
					}
					dataReader.Close();
				}
				dataReader = null;
			}
			catch
			{
				if (dataReader != null)
					dataReader.Close();
				throw;
			}
			
			return nbGroups;
		}
		
		public void DiscoverPeers(Guid sid, string pat)
		{
			Assert.String(pat, "pat");
			this.AssertState();

			// "wan:" searches only the WAN, "lan:" only the LAN, and no prefix searches both. For
			// example, "bob" runs both searches with "bob".
			if(!pat.StartsWith("wan:"))
			{
				// Replace removes every occurrence, not just the prefix: "lan:lan:x" becomes "x".
				string nat = pat.Replace("lan:", "");
				m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, Guid.Empty, this.GetType(), m_id, (int)CoreIM.SearchForPeers, sid, Data.PeerId, nat);
			}
			if(!pat.StartsWith("lan:"))
			{
				string nat = pat.Replace("wan:", "");
				m_vss.SearchPeer(sid, nat);
			}
		}
						
		#endregion
		
		#region Sign/Checks
		private static bool CheckSign(IPeer p, byte[] refBuffer, byte[] sign)
		{
			RSACryptoServiceProvider rsaProv = new RSACryptoServiceProvider();
			rsaProv.FromXmlString(p.PublicKey);
			
            // VerifyData hashes refBuffer with SHA-1 and checks the signature with that hash.
            return rsaProv.VerifyData(refBuffer, new SHA1CryptoServiceProvider(), sign); ;
		}
	
		internal static bool CheckSignForDescribe(IPeer p, byte[] sign)
		{
			// The signed data is the 16 bytes of Guid.ToByteArray. Signer and checker must build
			// it the same way.
			byte[] refBuffer = new byte[16];
			Buffer.BlockCopy(p.Id.ToByteArray(), 0, refBuffer, 0, 16); 		            
			return CheckSign(p, refBuffer, sign);
		}
		
		internal static byte[] CreateSignForDescribe(IPeer peer)
		{
			// Sig
			RSACryptoServiceProvider rsaProv = new RSACryptoServiceProvider();
			// Properties must hold the private key XML. Signing with a public-only key throws.
			rsaProv.FromXmlString(peer.Properties);
            byte[] buffer = new byte[16];
            Buffer.BlockCopy(peer.Id.ToByteArray(), 0, buffer, 0, 16);
			byte[] sign = rsaProv.SignData(buffer, new SHA1CryptoServiceProvider());			
			return sign;
		}
		#endregion
		#region Commit & Abort
		/// <summary>
		/// Load locale Peer information and set SpaceId to Data object.
		/// </summary>
		/// <exception cref="InvalidOperationException">Internal state is invalid.</exception>
		private void LoadLocalPeerInformation()
		{
			// Both are reset first, so a missing config entry leaves no local peer and an empty
			// id.
			Data.PeerId = System.Guid.Empty;
			m_local = null;
			
			string s = AConfigStorage.Get().Get(LOCAL_PEER_ID.ToString());
			
			if (s != null)
			{
				// Store value
				Data.PeerId = new System.Guid(s);
				
				// Provide it too through AppConfigManager
				string peerId = AppConfigManager.GetCustomValue("peer");
				
				// A "peer" value that is not a valid Guid is treated as absent and replaced.
				if (!string.IsNullOrEmpty(peerId))
				{
					try { new Guid(peerId); }
					catch { peerId = null; }
				}
				
				if (string.IsNullOrEmpty(peerId))
				{
					AppConfigManager.SetCustomValue("peer", Data.PeerId.ToString());
				}

				// The monitor is set up before the local peer is loaded.
				PeerMonitor.Init(Data.PeerId);

				// Store peer in cache
				m_local = m_os.Load(null, typeof(Peer), Data.PeerId) as IPeer;
			}

			// Retrieve all the well known peers
			IList<IPeer> peersTmp = GetKnownPeers();
			
			// Populate the Crypto Engine
			foreach (IPeer peer in peersTmp)
			{
				Data.AddKnownPeerID(peer.Id, peer.PublicKey, peer.Properties);
			}
		}

        /// <summary>
        /// Set / update the information of the local peer.
        /// </summary>
        /// <param name="pid">The identifier of the local peer.</param>
		public void SetLocalPeerInformation(System.Guid pid)
		{
			// Store information localy
		    AConfigStorage.Get().Save(LOCAL_PEER_ID.ToString(), pid.ToString());

			// The "peer" entry is always overwritten here, unlike at load time.
			Data.PeerId = pid;
			
			// Provide it too through AppConfigManager
			AppConfigManager.SetCustomValue("peer", Data.PeerId.ToString());

			PeerMonitor.Init(pid);
		}
		
		/// <summary>
		/// Discover peers remotely.
		/// </summary>
		/// <param name="pid">Identifier of the peer doing the request.</param>
		/// <param name="pat">Perform a research on the string starting from the beginning of the peer's name.</param>
		public void DiscoverPeersRemote(Guid sid, Guid pid, string pat)
		{
			Assert.String(pat, "pat");
			this.AssertState();

			IList l = CollectionsFactory.CreateArrayList();
			IList matches = CollectionsFactory.CreateArrayList();
			
			// pat is passed as the LIKE pattern as it stands, so any wildcards must already be in
			// it.
			m_os.FindObjects(l, null, typeof(Peer), false, false, false, new string[]{"name LIKE @patt"}, new object[]{pat});
			foreach ( IPeer p in l )
			{
				// The local peer always matches. Other peers match only when trusted and not
				// deleted.
				if(p.Id == Data.PeerId)
					matches.Add(p);
				
				else if ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER)
				{
					if(!p.IsDeleted)
					{
						matches.Add(p);
					}
				}
				else if ((p.Characteristics & PeerCharacteristic.AN_UNKNOWN_PEER) == PeerCharacteristic.AN_UNKNOWN_PEER)
				{
					int bg = BelongsToGroups(p.Id);
				}
			}

			// With no match, no reply is sent to the requester.
			if(matches.Count > 0)
				m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, pid, this.GetType(), m_id, (int)CoreIM.SendDiscoverPeers, sid, Data.PeerId, matches);
		}
		
		public void SendDiscoveredPeersRemote(Guid sid, Guid pid, IList l)
		{
			Assert.Argument(l, "l");
			this.AssertState();

			PeerDiscoveredInvoke(null, sid, pid, l);	
		}
		
		/// <summary>
		/// Delete peer.
		/// </summary>
		/// <exception cref="ArgumentNullException">Argument is null.</exception>
		/// <exception cref="InvalidOperationException">Class not initialized.</exception>
		/// <exception cref="DatabaseOperationException">Database operation failed.</exception>
		/// <exception cref="ArgumentException">Activity id is not valid.</exception>
		/// <exception cref="FSObjectInvalidAttributeException">Failed to communicate to not local peer.</exception>
		internal void Delete(Guid pid, Guid acid)
		{
			// validity check
			AssertState();

		    IPeer p = null;
			// FindOrCreatePeer can create either peer if it is missing, so Delete works on ids not
			// yet stored.
			Assert.IsValid(p = FindOrCreatePeer(pid));

			// load actor
			IPeer ac = null;
			Assert.IsValid(ac = FindOrCreatePeer(acid));

            IDbTransaction tr = null;

			lock (p)
			{
                // The object delete and the dictionary cleanup share one activity. Both are rolled
                // back together on failure.
                tr = DbManager.StartActivity();

				try
				{
					// Note that the operation is no more done through Internal Function Calling
					// we can provide a transaction safe system by ourselves
					m_os.Delete(tr, typeof(Peer), pid);

                    // remove entry in dico related to accept/refuse req
                    DbManager.DictionnaryService.DeleteItem(tr, MSG_ACCEPT_REQ + pid.ToString());
				
				    // Remove peer associated elements
				    Data.RemovePeerID(pid);
								
				    // change state
				    ((Peer)p).DateDelete = DateTime.Now;
				    DbManager.CompleteActivity(tr);

				}
				catch (Exception e)
				{
					DbManager.AbortActivity(tr);
					
					// Listeners get the failure before it is rethrown. On success they are told
					// after the commit, still under the lock.
					PeerDeletedInvoke(e, p, ac);
					throw;
				}
				
				PeerDeletedInvoke(null, p, ac);
			}
		}

		/// <summary>
		/// Destroy peer.
		/// </summary>
		/// <exception cref="ArgumentNullException">Argument is null.</exception>
		/// <exception cref="InvalidOperationException">Class not initialized.</exception>
		/// <exception cref="DatabaseOperationException">Database operation failed.</exception>
		/// <exception cref="ArgumentException">Activity id is not valid.</exception>
		/// <exception cref="FSObjectInvalidAttributeException">Failed to communicate to not local peer.</exception>
		internal void DeleteLocally(Guid pid, Guid acid)
		{
			Delete(pid, acid);
		}

       /// <summary>
        /// Undelete peer.
        /// </summary>
        /// <param name="tr">Transaction.</param>
        /// <param name="pid">Peer identifier.</param>
        /// <param name="acid">Actor identifier.</param>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        /// <exception cref="InvalidOperationException">Class not initialized.</exception>
        /// <exception cref="DatabaseOperationException">Database operation failed.</exception>
        /// <exception cref="ArgumentException">Activity id is not valid.</exception>
        /// <exception cref="FSObjectInvalidAttributeException">Failed to communicate to not local peer.</exception>
		public void Undelete(IDbTransaction tr, Guid pid, Guid acid)
		{
			// validity check
			AssertState();

		    IPeer p = null;
			Assert.IsValid(p = FindOrCreatePeer(tr, pid, null));

			// load actor
			IPeer ac = null;
			Assert.IsValid(ac = FindOrCreatePeer(tr, acid, null));

            lock (p)
			{
                try
                {
                    // IsDeleted is cleared only when the store reports an undelete. The key is
                    // registered again either way for trusted or local peers.
                    if (m_os.Undelete(tr, typeof(Peer), pid))
                        ((Peer)p).IsDeleted = false;
                    if ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER 
					|| p.Id == Data.PeerId)
                        Data.AddKnownPeerID(p.Id, p.PublicKey, p.Properties);
                }
                catch (Exception e)
                {
                    PeerUndeletedInvoke(e, p, ac);
                    throw;
                }

                PeerUndeletedInvoke(null, p, ac);
            }
        }
		
		/// <summary>
		/// This function is call when a peer is asking for a full state synchronization.
		/// This means that the restore has failed, could not be performed, or this is the first synchronization.
		/// </summary>
		/// <param name="fromPeer">From peer.</param>
		internal void AskFullSync(IPeer fromPeer, IRestaurationEntry re, byte[] sign)
		{
			// The request must come from the peer it names, and the restore entry must be for that
			// same peer; otherwise it is only traced.
			if (fromPeer.Id != ThreadMessageHeader.GetHeader().From ||
				re.Peerid != fromPeer.Id)
			{
				System.Diagnostics.Trace.WriteLine(string.Format("!> Invalid Ask for full sync for '{0}'/'{1}' by '{2}'", fromPeer, re.Id, ThreadMessageHeader.GetHeader().From));
				return;
			}
			
			// A request that carries our own id is not replayed.
			if (fromPeer.Id == Data.PeerId)
			{
				Console.Out.WriteLine("(!)> Don't replay ask for full sync: it's me who ask");
				return;
			}
			
			// load peer
			IPeer p = this.LoadPeerById(fromPeer.Id);
			// Only stored, trusted peers may ask for a full sync.
			if (p == null || ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) != PeerCharacteristic.TRUSTED_PEER))
			{
				System.Diagnostics.Trace.WriteLine(string.Format("!> Invalid Peer '{0}' in Ask for full sync [{1}]", fromPeer, p == null ? "null" : p.Characteristics.ToString()));
				return;
			}

			// Validate signature
			RSACryptoServiceProvider rsaProv = new RSACryptoServiceProvider();
			rsaProv.FromXmlString(p.PublicKey);
			// The signed data is the 16 bytes of the requester's id, as in CheckSignForDescribe.
			// It is checked against the stored key, not the received one.
			if (!rsaProv.VerifyData(p.Id.ToByteArray(), new SHA1CryptoServiceProvider(), sign))
			{
				System.Diagnostics.Trace.WriteLine(string.Format("Invalid Signature in Ask for full sync for '{0}' by '{1}'", fromPeer, ThreadMessageHeader.GetHeader().From));
				return;
			}
			
			// Discard previous invocations
			m_rls.ResetMethodInvocationAckForPeer(fromPeer.Id);
			
			// Construct a list of group we are mutual partner with
			List<IGroup> listOfGroupP = new List<IGroup>();
			Group.m_manager.GetGroupsOfPeer(listOfGroupP, p);
			
			// Remove group we are not a member of
			// Should be included in the GetGroupsOfPeer method but cant since it is a query by object
            // We need to retrieve the peer within the group in order to check which groups you BELONGS TO, through the GetGroupState
            List<IGroup> toRemove = new List<IGroup>();
			// Groups to drop are gathered first and removed afterwards, because removing from a
			// List while enumerating it throws.
			foreach (IGroup group in listOfGroupP)
			{
				// Only groups of which the local peer is still a member are kept.
				if (group == null || !PeerMonitor.IsMemberOfGroup(group.Id, Data.PeerId)) 
				{
                    toRemove.Add(group);
				}
			}
            foreach (IGroup group in toRemove)
            {
                listOfGroupP.Remove(group);
            }

			StringBuilder sb = new StringBuilder();
			foreach (IGroup group in listOfGroupP)
			{
				if (sb.Length > 0) sb.Append(',');
				sb.Append(group.Id);
			}
			System.Diagnostics.Trace.WriteLine("(!)> Start restauration for '" + re.Peerid + "' with groups: " + sb);
			
			List<MessageForSyncEntry> res = new List<MessageForSyncEntry>();
			
			// Save list for sync
			m_rls.AskForSynchronizationAll(res, p.Id, listOfGroupP, Data.MaxMessageSyncReply, re);
			
			// Send to requester
			if (res.Count > 0)
				m_vss.SyncRequestAcknowledge(Guid.Empty, fromPeer.Id, res);

			// Re-add peer as new member of all the concerned groups
			// -----------------------------
			// Invoke redo log entry for sync
			EntityMapping managerEntryMapping = m_os.FindEntityMapping(typeof(PeerManager));
			// Warn peer group is synchronizing
			
			// Create Adder List
			List<IPeer> peerList = new List<IPeer>();
			
			foreach (IGroup group in listOfGroupP)
			{
				// Early or deleted groups get no AddPeer replay.
				if (group.IsEarly || group.IsDeleted)
					continue;

				peerList.Clear();
				group.GetPeers(peerList);
				
				if (group.IsMember(fromPeer))
				{
					Console.Out.WriteLine(" > AskFullSync: Peer {0}: {1} member of {2}", fromPeer.Name, fromPeer.Id, group.Name);

					IPeer moderator = group.HasModerator ? group.GetModerator() : null;

					// Remove PeerManager redolog
					m_vss.RedoLogService.DeleteMethodInvocation(Guid.Empty, fromPeer.Id, Guid.Empty, managerEntryMapping.TypeId, m_id, group.Id, (int)GroupServerIM.AddPeer, true);
					// Date update is given by the peer
					Dictionary<string, object> parameters = new Dictionary<string, object>();
					parameters.Add("m", null);
					parameters.Add("groupCreation", true);

					m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, fromPeer.Id, typeof(GroupManager), Group.m_manager.Id, (int)GroupServerIM.AddPeer, group, Local, moderator, peerList, parameters);
				}
			}

			System.Console.Out.WriteLine("AskFullSync: {0} sync for {1}", res.Count, fromPeer.Id);
			// Log invoke back => redolog on the asked peer
			m_vss.SynchronizationAskedInvoke(null, p.Id, Guid.Empty, res);
			// ---------------
			// The sync is done (resolved!)
			m_vss.RedoLogService.DeleteMethodInvocation(Guid.Empty, Guid.Empty, Guid.Empty, managerEntryMapping.TypeId, m_id, p.Id, (int)PeerOntologyIM.AskSynchronization, true);
		}
		
		/// <summary>
		/// Load the picture of a peer.
		/// </summary>
		/// <param name="p">The peer.</param>
		/// <exception cref="ArgumentNullException">p is null.</exception>
		/// <exception cref="InvalidOperationException">Internal state is not valid.</exception>
		internal void LoadPicture(IPeer p)
		{
			Assert.Argument(p, "p");
			AssertState();
			
			Peer _p = (Peer)p;
			
			// With no stored content, a local peer that still claims a picture has the flag
			// cleared and is saved.
			using (Stream s = DbManager.GetContentById(null, _p.Id))
			{
				if (s != null && s.Length > 0)
				{
					byte[] buffer = new byte[s.Length];
					s.Read(buffer, 0, buffer.Length);
					_p.Picture = buffer;
				}
				else if (_p.Equals(m_local) && _p.HasPicture)
				{
                    System.Diagnostics.Trace.WriteLine(" !> My Picture was lost!");
                    _p.HasPicture = false;
                    _p.DateUpdate = TimeManager.Now;
                    m_os.Save(null, _p);
				}
				else
				    // When is the Picture registered?
                    if (_p.HasPicture)
                    {
                        System.Console.Out.WriteLine("----------- Look For Peer Image Register ---------------");
                    }
			}
		}
		
		/// <summary>
		/// Save a peer modified by the user.
		/// </summary>
		private void SavePicture(IDbTransaction tr, IPeer p)
		{
		}

        /// <summary>
        /// Store an instant message.
        /// </summary>
        /// <param name="mid">Message identifier.</param>
        /// <param name="gid">Group identifier.</param>
        /// <param name="fpid">From Peer identifier.</param>
        /// <param name="ptid">To Peer identifier.</param>
        /// <param name="m">Message.</param>
        /// <exception cref="ArgumentNullexception">Input value is null.</exception>
        /// <exception cref="InvalidOperationException">Manager is not initialized.</exception>
        /// <exception cref="DatabaseOperationException">Internal operation failed.</exception>
        /// <exception cref="ArgumentException">Message is empty.</exception>
        public IInstantMessage StoreInstantMessage(Guid mid, Guid gid, Guid fpid, Guid ptid, Guid confid, string m, DateTime dt)
        {
            Assert.String(m, "m");
            AssertState();
            // Create can hand back a message already stored under mid. A DateReceive other than
            // MinInvalid marks it as stored, and null is returned.
            InstantMessage im = (InstantMessage)m_os.Create(typeof(InstantMessage), mid);

            // received message may already exists, so...
            if (im.DateReceive != TimeManager.MinInvalid)
                return null;

            im.GroupId = gid;
            im.From = fpid;
            im.To = ptid;
            im.ConfId = confid;
            im.Content = m;
            im.DateReceive = dt;
            
            m_os.Save(im);

            return im;
        }

        /// <summary>
        /// Save the changes of a peer to disk.
        /// </summary>
        /// <param name="p">The peer.</param>
        /// <exception cref="ArgumentNullException">p is null.</exception>
        /// <exception cref="InvalidOperationException">Internal state is not valid.</exception>
        /// <exception cref="DatabaseOperationException">Internal operation failed.</exception>
        /// <exception cref="FSObjectOperationForbiddenException">Internal object need to operate later.</exception>
        /// <exception cref="FSObjectInvalidCastException">A peer cannot be cast to Peer.</exception>
        /// <exception cref="FSObjectInvalidAttributeException">An object has not all his attributes initialized.</exception>
        /// <exception cref="FSObjectFoundButNotOrderedException">Inside a transaction, re-acquisition of an object without locking fails.</exception>
        /// <exception cref="ArgumentException">Registration request list in not valid.</exception>
        /// <exception cref="FileTransferException">Peer registration failed.</exception>
        /// <exception cref="TaskCanceledException">Task was cancelled.</exception>
        internal void CommitChanges(IPeer p)
        {
			Assert.Argument(p, "p");
			AssertState();
			
			// Changes are copied onto the stored instance pl. If the peer is not stored, nothing
			// happens and no event is raised.
			Peer pl = (Peer)LoadPeerById(p.Id);
			if (pl==null)
                return;

			lock (pl)
			{
				try
				{
					if (!(p is Peer))
						throw new Exception("invalid_state");

					Peer p1 = (Peer)p;

					// Stored picture content is destroyed first and its pending send unregistered.
					// It is written again only for the local peer.
					if (DbManager.ExistsContent(null, p.Id))
					{
						m_fts.UnregisterSendMessage(p.Id);
                        System.Diagnostics.Debug.WriteLine(" > Destroy Image of Peer: " + p.Id);
                        DbManager.DestroyContent(null, p.Id); // destroy peer associated image
                    }

					// ensure that the identity picture is properly managed
					if (pl.Id == Data.PeerId && pl.HasPicture && pl.Picture == null)
					{
						System.Diagnostics.Trace.WriteLine(" !> My img state is invalid");
						pl.HasPicture = false;
					}
					else if (pl.Id == Data.PeerId && pl.HasPicture && pl.Picture != null)
					{
						MemoryStream ms = new MemoryStream(pl.Picture);
						try
						{
							DbManager.AddContent(null, pl.Id, MD5Signature.Process(ms), (int)ms.Length, ms);
							ms.Close();
						}
						finally
						{
							if (ms != null)
								ms.Dispose();
						}
					}

					pl.Name = p.Name;
				 	pl.Description = p.Description;
				 	
				 	// Picture bytes of remote peers are not kept in memory.
				 	if (pl.Id != Data.PeerId) 
				 		pl.Picture = null;
				 	
				 	pl.HasPicture = p1.HasPicture;
                    pl.DateUpdate = DateTime.Now;
                    
                    m_os.Save(pl);
                    pl.OnFSChanged(FSChangedArgs.None);

					EntityMapping managerEntryMapping = m_os.FindEntityMapping(typeof(PeerManager));
					
					// nope be default, this function is interne.
					// But auto sync entry are here only when there is no commit manager
					// we could send it to the transaction anyway
					m_rls.DeleteMethodInvocation(Guid.Empty, Guid.Empty, Guid.Empty, managerEntryMapping.TypeId, m_id, pl.Id, 0, true);
				}
				catch (Exception e)
				{
					PeerDataChangedInvoke(e, pl);
					throw;
				}
				PeerDataChangedInvoke(null, pl);
			}
		}
        #endregion

        /// <summary>
        /// Commit in local the peer objects present in ptr.
        /// </summary>
        /// <param name="tr">Transaction.</param>
        /// <param name="p">Peer data.</param>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        /// <exception cref="InvalidOperationException">Not initialized.</exception>
        /// <exception cref="FileTransferException">Failed to process.</exception>
        /// <exception cref="DatabaseOperationException">Internal operation failed.</exception>
        internal void CommitLocally(IDbTransaction tr, IPeer p)
        {
            // validity checks
            Assert.Argument(p, "p");
            AssertState();
			
            try
            {

                // put early peer in cache to support peer loading.
				// can be interesting
				lock (p)
				{
					// A peer not yet cached is cached as early, so loads during the save find this
					// instance.
					object o = m_os.FindObjectInCache(typeof(Peer), p.Id);
					
					if (o == null)
					{
		                ((Peer)p).IsEarly = true;
						m_os.AddObjectToCache(typeof(Peer), p.Id, p);
					}
					
					// process peer picture
					if (p.Id != Data.PeerId && p is Peer && ((Peer)p).HasPicture)
						LoadPicture(p);

					// save peer
					m_os.Save(tr, p);
					// Only trusted peers and the local peer are added to the known ids.
					if ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER 
						|| p.Id == Data.PeerId)
						Data.AddKnownPeerID(p.Id, p.PublicKey, p.Properties);
				}
			}
			catch (Exception e)
            {
				PeerCreatedOrModifiedInvoke(e, true, p);
                throw;
            }
			PeerCreatedOrModifiedInvoke(null, true, p);
        }
		
		internal void CommitLocally(IPeer p)
		{
			CommitLocally(null, p);
		}

        /// <summary>
        /// Abort the peer objects modified contained in p.
        /// </summary>
        /// <param name="p">The peer.</param>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        /// <exception cref="InvalidOperationException">Not initialized.</exception>
        internal void AbortChanges(IPeer p)
        {
            // validity checks
            Assert.Argument(p, "p");
            AssertState();
        }

        #region Online/Offline
        internal void OnlineOn(Guid pid, byte[][] locations)
        {
        	// Register peer
        	if (locations != null)
        	{
        		for (int i = 0; i < locations.Length; i++)
        		{
        			// Each location is 6 bytes: an IPv4 address, then the port. Entries of any
        			// other length are skipped.
        			if (locations[i] != null && locations[i].Length == 6)
        			{
	        			// Compute
	        			byte[] ip = new byte[4];
	        			Buffer.BlockCopy(locations[i], 0, ip, 0, 4);
	        			
	        			ushort port = BitConverter.ToUInt16(locations[i], 4);
	        			
	        			// Add
	        			PeerMonitor.PeerWasSeen(pid, ip, (int)port, NetworkType.Direct);
	        			
	        			Console.WriteLine("PeerManager.Online pid={0} @{1}.{2}.{3}.{4}:{5}", pid, ip[0], ip[1], ip[2], ip[3], port);
	        		}
        		}
        	}
        	
        	// Online runs even when no location was given or none was usable.
        	Online(pid);
        }

		internal void DescribePeerOnRelay(Guid toPeerId, int descriptionStep, Dictionary<string, object> props)
		{
			// We describe ourselves to toPeerId at the given step, always through a volatile
			// invocation.
			m_vss.VolatileInvoke(System.Guid.NewGuid(), Guid.Empty, Data.PeerId, toPeerId, typeof(PeerManager), m_id, (int)CoreIM.DescribePeer, new object[]{Data.PeerId, descriptionStep, props}, true);
		}

        /// <summary>
        /// Handle one step of the description exchange between peers.
        /// </summary>
        /// <param name="pid">Peer identifier.</param>
        /// <param name="descriptionStep">Description step.</param>
        /// <param name="props">Description properties.</param>
		internal void DescribePeer(Guid pid, int descriptionStep, Dictionary<string, object> props)
		{		
			// The sender comes from the thread message header, not from the arguments; steps 1 and
			// 3 reject descriptions whose peer id differs from it.
			Guid from = ThreadMessageHeader.GetHeader().From;
			
			//1. describe
			if (pid == Data.PeerId && descriptionStep == 0 && props == null)
			{
				props = new Dictionary<string, object>();
				props["pid"] = Data.PeerId;
				props["name"] = m_local.Name;
				props["description"] = m_local.Description;
				props["image"] = m_local.Picture;
				
				// Add network transport
				if (PeerMonitor.IsConnected(from, NetworkType.Direct))
					m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, from, typeof(PeerManager), m_id, (int)CoreIM.DescribePeer, pid, 1, props);
				else if (PeerMonitor.IsConnected(from)) //normal LAN, WAN or UDP connection
					m_vss.VolatileInvoke(Guid.NewGuid(), Guid.Empty, Data.PeerId, from, typeof(PeerManager), m_id, (int)CoreIM.DescribePeer, new object[]{pid, 1, props}, false);
			}
			//2. get complete peer descripttion
			else if (descriptionStep == 1 && props != null)
			{
				// A missing "pid", a value that is not a Guid, or an empty Guid ends the step
				// without changes.
				if (!props.ContainsKey("pid") || !(props["pid"] is Guid)) return;
				if ((Guid)props["pid"] == Guid.Empty) return;
				
				// A peer only describes itself
				if ((Guid)props["pid"] != from)
				{
					System.Diagnostics.Trace.WriteLine(String.Format("!> Invalid describ from '{0}' / expect: {1}", from, props["pid"]));
					return;
				}
				Peer tmpP = LoadPeerById((Guid)props["pid"]) as Peer;
				// Only peers already stored are updated; a description of an unknown peer is
				// dropped.
				if (tmpP == null) return;
				
				if (props.ContainsKey("name")) tmpP.Name = props["name"].ToString();
				if (props.ContainsKey("description")) tmpP.Description = props["description"].ToString();
				// An "image" entry that is null clears the picture. A value of any type other than
				// byte[] is ignored.
				if (props.ContainsKey("image") && (props["image"] == null || props["image"] is byte[])) 
					tmpP.Picture = props["image"] as byte[];
				
				// Clearing IsEarly marks the description as received, so
				// PeerMonitor_PeerStateChanged no longer describes this peer when it comes online.
				tmpP.IsEarly = false;
				m_os.Save(tmpP);
				tmpP.OnFSChanged(FSChangedArgs.None);
			}
			//3. receive description by someone else
			else if (descriptionStep == 2 && props != null)
			{
				IPeer p = props["peer"] as IPeer;
				
				//don't need description since it is me who asked to the peer
				//not sure if needed since it can appear that on a third client it can be the same pid than a peer who asked to a precedent client
				// => maybe futur control needed for avoiding sending wrong description since the peer data may be the one of the previous client
				if (from == Data.PeerId || (p != null && p.Id == Data.PeerId)) return;
				
				// "characteristic" must be present and hold a boxed int, or this line throws. It
				// is read even when "peer" is null.
				int reqStatus = (int)props["characteristic"];
				
				if (p != null)
				{
					// Check signature
					if (!props.ContainsKey("sign"))
					{
						System.Diagnostics.Debug.WriteLine("> Acceptation Request : the signature is not set");
					}
					else
					{
						byte[] sign = (byte[])props["sign"];
						
						// The signature is checked against the public key carried by p. The signed
						// data is the 16 bytes of p.Id.
						if (!CheckSignForDescribe(p, sign))
						{
							System.Diagnostics.Debug.WriteLine("> Acceptation Request : invalid signature");
						}
						else
						{
							string req = null;
							
							// A potential free text message to display
							if (props.ContainsKey("msg"))
							{
								if (props["msg"] != null)
									req = (string)props["msg"];
								
								if (!string.IsNullOrEmpty(req))
									PeerAcceptationRequestMessageInvoke(null, p, req);
							}
							
							// Process previsously unknown peer
							bool alreadyKnown = LoadPeerById(p.Id) != null;
							
							// Save new peer anyway if the product is legit
							// But we still can refuse it...
							if (!alreadyKnown)
							{
								// A new peer is stored only when "characteristic" is 0; it is then
								// flagged AN_ACCEPTATION_REQUEST and reported to clients.
								if (reqStatus == 0)
								{
									p.Characteristics |= PeerCharacteristic.AN_ACCEPTATION_REQUEST;

									// Save peer
									p.CommitLocally();
									
									// Invoke request for client applications
									this.PeerAcceptationRequestInvoke(null, p, null);
								}
							}
							else
							{						
								IPeer tempPeer = LoadPeerById(p.Id);
								
								// The checks run in this order. An unwanted flag wins over any
								// other flag, and that peer always gets a decline.
								if ((tempPeer.Characteristics & PeerCharacteristic.AN_UNWANTED_PEER)
									== PeerCharacteristic.AN_UNWANTED_PEER)
								{
									// Send a decline message in each case
									ThreadPool.QueueUserWorkItem(delegate(object a)
                                    {
										tempPeer.SendAcceptationResponse(false, false);
									});
								}
								else if ((tempPeer.Characteristics & PeerCharacteristic.AN_UNKNOWN_PEER)
									== PeerCharacteristic.AN_UNKNOWN_PEER)
								{
									// Modify characteristic
									tempPeer.Characteristics &= ~PeerCharacteristic.AN_UNKNOWN_PEER;
									tempPeer.Characteristics |= PeerCharacteristic.AN_ACCEPTATION_REQUEST;

									// Save peer
									tempPeer.CommitLocally();
				
									// Invoke request for client applications
									this.PeerAcceptationRequestInvoke(null, tempPeer, null);
								}
								else if ((tempPeer.Characteristics & PeerCharacteristic.A_DECLINED_PEER)
									== PeerCharacteristic.A_DECLINED_PEER)
								{
									// Modify characteristic
									tempPeer.Characteristics &= ~PeerCharacteristic.A_DECLINED_PEER;
									tempPeer.Characteristics |= PeerCharacteristic.AN_ACCEPTATION_REQUEST;

									// Save peer
									tempPeer.CommitLocally();
				
									// Invoke request for client applications
									this.PeerAcceptationRequestInvoke(null, tempPeer, null);
								}
								// Already trusted, answer the request
								else if ((tempPeer.Characteristics & PeerCharacteristic.TRUSTED_PEER)
									== PeerCharacteristic.TRUSTED_PEER) 
								{
									// The second argument of SendAcceptationResponse is true only
									// when "characteristic" is 0.
									if (reqStatus == 0)
									{
										ThreadPool.QueueUserWorkItem(delegate(object a)
                                      	{
											tempPeer.SendAcceptationResponse(true, true);
										});
									}
									else
									{
										ThreadPool.QueueUserWorkItem(delegate(object a)
                                      	{
											tempPeer.SendAcceptationResponse(true, false);
										});
									}
								}
								// Maybe we are just authenticated without mutual agreement, and ask to be accepted
								else if (tempPeer.Characteristics == 0 && reqStatus == 0) // Legacy 
								{
										ThreadPool.QueueUserWorkItem(delegate(object a)
                                      	{
											tempPeer.SendAcceptationResponse(true, true);
										});
								}
							}
						}
					}
				}
				else
					System.Diagnostics.Debug.WriteLine("> Acceptation Request : from peer is not set");
			}
			//4. Receipt answer (receive a response describe)
			else if (descriptionStep == 3 && props != null)
			{
				// The direct cast throws if "peer" holds a non-IPeer value. A null value is
				// rejected just below.
				IPeer p = (IPeer)props["peer"];
				
				// Be sure it is for us!
				if (p == null || p.Id != from)
				{
					System.Diagnostics.Trace.WriteLine(String.Format("!> Invalid describ from '{0}' / expect: {1}", from, p == null ? "null" : p.Id.ToString()));
					return;
				}
				
				// IsKnownPeer also counts peers the monitor knows, but LoadPeerById can still
				// return null for those.
				bool alreadyKnown = IsKnownPeer(p.Id);
				IPeer tempPeer = null;
				if (alreadyKnown)
					tempPeer = LoadPeerById(p.Id);
				
				// Check signature
				if (!props.ContainsKey("sign"))
				{
					System.Diagnostics.Debug.WriteLine("> Acceptation Response : the signature is not set");
				}
				else
				{
					byte[] sign = (byte[])props["sign"];
					
					if (!CheckSignForDescribe(p, sign))
					{
						System.Diagnostics.Debug.WriteLine("> Acceptation Response : invalid signature");
					}
					else
					{
						// "accept" must be present as a boxed bool, or this line throws.
						bool accept = (bool)props["accept"];

						// Save in case of accept the new peer
						if (accept && tempPeer == null)
							tempPeer = FindOrCreatePeer(null, from, p); 

						// Delete Accept Response
						if (tempPeer != null)
						{
							// Same key as the one removed in Delete: MSG_ACCEPT_REQ followed by
							// the peer id.
							string dicoMsg = MSG_ACCEPT_REQ + tempPeer.Id;
							DbManager.DictionnaryService.DeleteItem(null, dicoMsg);
							
							// Only peers with no flags, or flagged unknown or declined, take the
							// answer. Trusted or unwanted peers keep their flags.
							if (tempPeer.Characteristics == 0
								|| ((tempPeer.Characteristics & PeerCharacteristic.AN_UNKNOWN_PEER) == PeerCharacteristic.AN_UNKNOWN_PEER)
								|| ((tempPeer.Characteristics & PeerCharacteristic.A_DECLINED_PEER) == PeerCharacteristic.A_DECLINED_PEER))
							{
								tempPeer.Characteristics &= ~PeerCharacteristic.A_DECLINED_PEER;
								tempPeer.Characteristics &= ~PeerCharacteristic.AN_UNKNOWN_PEER;
								
								// Acceptance sets TRUSTED_PEER, refusal sets A_DECLINED_PEER. Both
								// clear the unknown and declined flags first.
								PeerCharacteristic pc = accept ? PeerCharacteristic.TRUSTED_PEER : PeerCharacteristic.A_DECLINED_PEER;
								tempPeer.Characteristics |= pc;

								// Save peer
								tempPeer.CommitLocally();

								// Cleanup internal of local peer
								// Detect descline response
								if (!accept)
									tempPeer.DeleteLocally();
								
								// Invoke request for client applications
								this.PeerAcceptationRequestInvoke(null, tempPeer, null);
							}
							else
								System.Diagnostics.Debug.WriteLine("> Acceptation Response: peer [" + from 
                                    + "] has not the flag 'PeerCharacteristic.AcceptationRequest' set");
						}
						else
							System.Diagnostics.Debug.WriteLine("> Acceptation Response: peer [" + from + "] is unknown");
					}
				}
			}
			else
			{
				System.Diagnostics.Debug.WriteLine(" ~> Describe not for me (" + from + " to " + pid+ ")");
			}
		}
		
		/// <summary>
		/// Treat the event that a peer is online.
		/// </summary>
		/// <param name="pid">The identifier of the concerned peer.</param>
		internal void Online(System.Guid pid)
		{
			// validity checks
			AssertState();
			
			// try to get peer! May be already cached!
			Peer p = m_os.Load(typeof(Peer), pid) as Peer;
			
			if (p != null)
			{
				// Only peers in GetKnownPeers count, so unknown, unwanted and declined peers are
				// never marked online.
				IList<IPeer> peers = GetKnownPeers();
				
				if (peers != null)
				{
					foreach (IPeer peer in peers)
					{
						if (peer.Id == pid)
						{
							Console.WriteLine("PeerManager.Online found pid={0}", pid);
							p.IsOnline = true;
							PeerOnlineInvoke(null, p);
							// The loop stops at the match. Only legacy peers that sort before it
							// by name are sent an acceptation request.
							break;
						}
						else if (peer.Characteristics == 0 /*legacy*/)
						{
							// async
							ThreadPool.QueueUserWorkItem(delegate (object a)
                           	{
								peer.SendAcceptationRequest(string.Empty);
							});
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Treat the event that a peer is offline.
		/// </summary>
		/// <param name="pid">The identifier of the concerned peer.</param>
		/// <exception cref="ArgumentNullException">pid is null.</exception>
		/// <exception cref="ArgumentException">state is not valid.</exception>
		/// <exception cref="DatabaseOperationException">Failed to access to database.</exception>
		/// <exception cref="InvalidOperationException">Internal state is not valid.</exception>
		internal void Offline(System.Guid pid)
		{
			Console.WriteLine("PeerManager.Offline. pid={0}", pid);
			
			// validity checks
			AssertState();
			
			// try to get peer!
			Peer p = m_os.Load(typeof(Peer), pid) as Peer;
			
			if (p != null)
			{
				// List of all known peers -> Get from GetKnownPeers!
				IList<IPeer> peers = GetKnownPeers();
				if (peers != null)
				{
					foreach (IPeer peer in peers)
					{
						// Only a known peer is marked offline and disconnected on every network
						// type; other ids are ignored.
						if (peer.Id == pid)
						{
							Console.WriteLine("PeerManager.Offline found pid={0}", pid);
							p.IsOnline = false;
							PeerOfflineInvoke(null, p);
							PeerMonitor.DisconnectPeer(pid, NetworkType.All);
							break;
						}
					}
				}
			}
		}
		#endregion Online/Offline

        #region IM Management
        /// <summary>
        /// Store an instant message and raise the matching event.
        /// </summary>
        internal void SendMessage(Guid fpid, IPeer fp, Guid ptid, Guid confid, string m, Guid mid)
        {
            Assert.String(m, "message");
            AssertState();
            
            ThreadMessageHeader tmh = ThreadMessageHeader.GetHeader();
            // A local call is stamped with the current time. A remote one keeps the Local time
            // from its message header.
            IInstantMessage im = StoreInstantMessage(mid, Guid.Empty, fpid, ptid, confid, m, tmh.LocalCall ? TimeManager.Now : tmh.Local);
            // A null message means a duplicate, so no event is raised. Remote messages raise
            // received events; local ones raise the sent event.
            if (im != null && !tmh.LocalCall)
            {
                // An empty conference id means a plain peer message; any other id goes to the
                // conference event.
                if (confid == Guid.Empty)
                    PeerMessageReceivedInvoke(null, im);
                else
                    ConfPeerMessageReceivedInvoke(null, im);
            }
            else if (im != null)
            	PeerMessageSentInvoke(null, im);
        }
		
        public void SendMessage(Guid toPeer, Guid confid, IList peers, SEConfMessage message)
        {
        	// Messages for any other peer are dropped. peers must be a List<IPeer>, or the cast
        	// throws.
        	if (toPeer == Data.PeerId)
            	SEConfMessageReceivedInvoke(toPeer, confid, (List<IPeer>)peers, message);
        }
		
        public void ForwardMessage(IPeer to, Guid confid, IList peers, SEConfMessage message)
        {
        	if (to == null || to.Id == Guid.Empty || confid == Guid.Empty || peers == null || message == null) return;
        	// Forwarding to a single peer happens only over a LAN connection. Other connections
        	// send nothing.
        	if (PeerMonitor.IsConnected(to.Id))
        	{
        		// LAN ONLY!!!
        		if(PeerMonitor.IsConnected(to.Id, NetworkType.LAN))
                	m_vss.VolatileInvoke(confid, Guid.Empty, Data.PeerId, to.Id, typeof(PeerManager), m_id, (int)CoreIM.SendSEConfMessage, new object[]{to.Id, confid, peers, message}, true);
			}
        }
        public void ForwardMessageToAll(Guid confid, IList peers, SEConfMessage message)
        {
        	if (confid == Guid.Empty || peers == null || message == null) return;
        	foreach (IPeer to in peers)
        	{
        		// Broadcast goes over any connection, skips the local peer, and uses a new message
        		// id for each send.
        		if (PeerMonitor.IsConnected(to.Id) && to.Id != Data.PeerId)
        		{
                	m_vss.VolatileInvoke(Guid.NewGuid(), Guid.Empty, Data.PeerId, to.Id, typeof(PeerManager), m_id, (int)CoreIM.SendSEConfMessage, new object[]{to.Id, confid, peers, message}, true);
        		}
        	}
        }
        
        /// <summary>
        /// This function is returning the whole list of received messages from a selected peer.
        /// </summary>
        /// <param name="l">List receiving the messages.</param>
        /// <param name="pid">identifier of the local peer</param>
        internal void FindReceivedMessages(System.Collections.IList l, Guid pid)
        {
            Assert.Argument(l, "l");
            AssertState();
            // Two queries append to the same list. The first gets direct messages to pid, the
            // second group messages not sent by pid.
            m_os.FindObjects(l, null, typeof(InstantMessage), new string[]{"date_receive desc"}, false, false, false, new string[]{"fk_peer_to_id=@tid","conf_id=@confid"}, new object[]{pid,Guid.Empty});
        	// Both queries exclude conference messages. Each is ordered by date on its own, not
        	// merged.
        	m_os.FindObjects(l, null, typeof(InstantMessage), new string[]{"date_receive desc"}, false, false, false, new string[]{"fk_group_id<>@gid","fk_peer_from_id<>@pid","conf_id=@confid"}, new object[]{Guid.Empty,pid,Guid.Empty});
        }

        internal void FindSentMessages(System.Collections.IList l, Guid pid)
        {
            Assert.Argument(l, "l");
            AssertState();
            m_os.FindObjects(l, null, typeof(InstantMessage), new string[]{"date_receive desc"}, false, false, false, new string[]{"fk_peer_from_id=@fid","conf_id=@confid"}, new object[]{pid,Guid.Empty});
        }

        #endregion

        #region Properties
        /// <summary>
        /// Object name.
        /// </summary>
        public System.Guid Id { get { return m_id; } set { m_id = value; } }

		public System.Guid TypeId
		{
			get
			{
				// The mapping is looked up on every read.
				return m_os.FindEntityMapping(typeof(PeerManager)).TypeId;
			}
		}
		
		/// <summary>
		/// Definition of the local peer.
		/// </summary>
		public IPeer Local
		{
			get
			{
				return m_local;
			}
			set
			{
				Assert.Argument(value, "value");
				// The id is persisted before m_local changes. The key is registered whatever flags
				// the peer has.
				SetLocalPeerInformation(value.Id);

				m_local = value;
				Data.AddKnownPeerID(value.Id, value.PublicKey, value.Properties);
			}
		}
        #endregion
        #region IPEERSERVICE Members
        private event PeerCreatedOrModifiedHandler m_peer_created_or_modified;
        public event PeerCreatedOrModifiedHandler PeerCreatedOrModified
        {
            add { m_peer_created_or_modified += value; }
            remove { m_peer_created_or_modified -= value; }
        }

        private event PeerMessageReceivedHandler m_peer_message_received;
        public event PeerMessageReceivedHandler PeerMessageReceived
        {
            add { m_peer_message_received += value; }
            remove { m_peer_message_received -= value; }
        }

        private event PeerMessageReceivedHandler m_peer_message_sent;
        public event PeerMessageReceivedHandler PeerMessageSent
        {
            add { m_peer_message_sent += value; }
            remove { m_peer_message_sent -= value; }
        }

        private event ConfMessageReceivedHandler m_conf_message_received;
        public event ConfMessageReceivedHandler PeerConfMessageReceived
        {
            add { m_conf_message_received += value; }
            remove { m_conf_message_received -= value; }
        }

        private event PeerDeletedHandler m_peer_deleted;
        public event PeerDeletedHandler PeerDeleted
        {
            add { m_peer_deleted += value; }
            remove { m_peer_deleted -= value; }
        }

        private event PeerUndeletedHandler m_peer_undeleted;
        public event PeerUndeletedHandler PeerUndeleted
        {
            add { m_peer_undeleted += value; }
            remove { m_peer_undeleted -= value; }
        }

        private event EventHandler<PeerEventArgs> m_peer_online;
        public event EventHandler<PeerEventArgs> PeerOnline
        {
            add { m_peer_online += value; }
            remove { m_peer_online -= value; }
        }
        
        private event EventHandler<PeerEventArgs> m_peer_accept_request;
        public event EventHandler<PeerEventArgs> PeerAcceptationRequest
        {
            add { m_peer_accept_request += value; }
            remove { m_peer_accept_request -= value; }
        }
        
		private event EventHandler<PeerEventArgs> m_peer_accept_request_msg;
        public event EventHandler<PeerEventArgs> PeerAcceptationRequestMessage 
        {
            add { m_peer_accept_request_msg += value; }
            remove { m_peer_accept_request_msg -= value; }
        }
        
        private event EventHandler<PeerEventArgs> m_peer_offline;
        public event EventHandler<PeerEventArgs> PeerOffline
        {
            add { m_peer_offline += value; }
            remove { m_peer_offline -= value; }
        }

        private event EventHandler<PeerEventArgs> m_peer_data_changed;
        public event EventHandler<PeerEventArgs> PeerDataChanged
        {
            add { m_peer_data_changed += value; }
            remove { m_peer_data_changed -= value; }
        }

        private event PeerDiscoveredHandler m_peer_discovered;
        public event PeerDiscoveredHandler PeerDiscovered 
        {
            add { m_peer_discovered += value; }
            remove { m_peer_discovered -= value; }
        }
        
		private event EventHandler<SEConfMessageArgs> m_conf_msg;
		public event EventHandler<SEConfMessageArgs> SEConfMessageReceived
		{
			add { m_conf_msg+= value; }
			remove { m_conf_msg -= value; }
		}

		// bw compat
		public event ConfMessageReceivedHandler ConfMessageReceived
        {
            add { m_conf_message_received += value; }
            remove { m_conf_message_received -= value; }
        }

		#endregion
		
		void m_vss_PeersFound(object sender, SearchResultEventArgs e)
		{
			if (e == null) return;
			
			List<Dictionary<string, string>> lines = e.Result;
			ArrayList peers = new ArrayList(lines.Count);
			// FromXmlString checks that the key parses. Any line with a bad key, a bad id or a
			// missing field is skipped silently.
			RSACryptoServiceProvider rsaProv = new RSACryptoServiceProvider();
			foreach (Dictionary<string, string> line in lines)
			{
				try
				{
					rsaProv.FromXmlString(line["pk"]);
					Guid pid = new System.Guid(line["id"]);

					// CreatePeer does not save, so discovered peers stay in memory only.
					peers.Add(CreatePeer(pid, line["name"], line["description"], line["pk"]));
				}
				catch {}
			}

			PeerDiscoveredInvoke(null, Guid.Empty, e.FromPeerId, peers);
		}
		
		void PeerMonitor_PeerStateChanged(object sender, PeerStateEventArgs e)
		{
			if (e.IsOnline.HasValue && e.IsOnline.Value)
			{
				Peer p = LoadPeerById(e.PeerId) as Peer;
				// Only early peers, whose description has not yet arrived, are described when they
				// come online.
				if (p == null || p.IsEarly == false) return;
				ASyncDescribe(p);
			}
		}
		
		private void ASyncDescribe(object o)
		{
			Peer tempPeer = o as Peer;
			if (tempPeer == null) return;
			// Only peers with no flags, other than the local one, are sent an acceptation request.
			if (tempPeer.Characteristics == 0 && tempPeer.Id != Local.Id) 
				tempPeer.SendAcceptationRequest(string.Empty);
		}
		
		#region Events invokers
		//for SEConference
		public void SEConfMessageReceivedInvoke(Guid toPeer, Guid conferenceId, List<IPeer> peers, SEConfMessage message)
		{
			if (m_conf_msg != null)
				m_conf_msg(this, new SEConfMessageArgs(toPeer, conferenceId, peers, message));
		}
		
		
		//For the Peer Graphical User Interfaces

		public void PeerCreatedOrModifiedInvoke(Exception e, bool creation, IPeer p)
		{
			if (m_peer_created_or_modified != null)
                m_peer_created_or_modified(e, creation, p);
		}

        public void PeerMessageReceivedInvoke(Exception e, IInstantMessage im)
        {
            if (m_peer_message_received != null)
                m_peer_message_received(e, ThreadMessageHeader.GetHeader().LocalCall, im);
        }

        public void PeerMessageSentInvoke(Exception e, IInstantMessage im)
        {
            if (m_peer_message_sent != null)
                m_peer_message_sent(e, ThreadMessageHeader.GetHeader().LocalCall, im);
        }
        
        public void ConfPeerMessageReceivedInvoke(Exception e, IInstantMessage im)
        {
            if (m_conf_message_received != null)
                m_conf_message_received(e, ThreadMessageHeader.GetHeader().LocalCall, im);
        }

        public void PeerDeletedInvoke(Exception e, IPeer p, IPeer ac)
        {
            if (m_peer_deleted != null)
                m_peer_deleted(e, ThreadMessageHeader.GetHeader().LocalCall, p, ac);
        }

        public void PeerUndeletedInvoke(Exception e, IPeer p, IPeer ac)
        {
            if (m_peer_undeleted != null)
                m_peer_undeleted(e, ThreadMessageHeader.GetHeader().LocalCall, p, ac);
        }

        public void PeerOnlineInvoke(Exception e, IPeer p)
        {
			if (m_peer_online != null)
				m_peer_online(this, new PeerEventArgs(p, e));
        }

		internal void PeerAcceptationRequestInvoke(Exception e, IPeer p, object tag)
        {
			if (m_peer_accept_request != null)
				m_peer_accept_request(this, new PeerEventArgs(p, e, tag));
        }

		internal void PeerAcceptationRequestMessageInvoke(Exception e, IPeer p, string msg)
        {
			if (m_peer_accept_request_msg != null)
				m_peer_accept_request_msg(this, new PeerEventArgs(p, e, msg));
        }

        public void PeerOfflineInvoke(Exception e, IPeer p)
        {
			if (m_peer_offline != null)
				m_peer_offline(this, new PeerEventArgs(p, e));
        }

        public void PeerDataChangedInvoke(Exception e, IPeer p)
        {
			if (m_peer_data_changed != null)
				m_peer_data_changed(this, new PeerEventArgs(p, ThreadMessageHeader.GetHeader().LocalCall, e));
        }

        public void PeerDiscoveredInvoke(Exception e, System.Guid sid, System.Guid pid, IList ml)
        {
			if (m_peer_discovered != null)
                m_peer_discovered(e, ThreadMessageHeader.GetHeader().LocalCall, sid, ml, pid);
        }
        #endregion

		
		
        #region IVirtualSpaceEntityTriggers Members
        public bool CanCreate(IDbTransaction tr, Type t, object k)
        {
            return true;
        }

        public void AfterCreate(IDbTransaction tr, Type t, object o)
        {
        }

        public bool CanSave(IDbTransaction tr, Type t, object o)
        {
            // validity checks
            Assert.Argument(t, "t");
            Assert.Argument(o, "o");
            Assert.State(m_os, "os");

			IPeer p = o as IPeer;
			
			if (p != null && !p.IsEarly)
            	SavePicture(tr, o as IPeer);
            
            return true;
        }

        public void AfterSave(IDbTransaction tr, Type t, object o)
        {
        }

        public bool CanLoad(IDbTransaction tr, Type t, object k)
        {
            return true;
        }

        public void AfterLoad(IDbTransaction tr, Type t, object o)
        {
        }

        public bool CanDestroy(IDbTransaction tr, Type t, object k)
        {
            // validity checks
            Assert.Argument(t, "t");
            Assert.Argument(k, "k");
            AssertState();

            // Destroy optionnal image associated with peer
            System.Diagnostics.Debug.WriteLine(" > Destroy Image of Peer: " + k + " before Destroy");
            // The content is destroyed with a null transaction, so it is not part of tr.
            DbManager.DestroyContent(null, (Guid)k);

            return true;
        }

        public void AfterDestroy(IDbTransaction tr, Type t, object k)
        {
        }

        public bool CanDelete(IDbTransaction tr, Type t, object k)
        {
            return true;
        }

        public void AfterDelete(IDbTransaction tr, Type t, object k)
        {
        }

        public bool CanUndelete(IDbTransaction tr, Type t, object k)
        {
            return true;
        }

        public void AfterUndelete(IDbTransaction tr, Type t, object k)
        {
			// k is expected to be the Peer object itself. For any other value this trigger does
			// nothing.
			Peer p = k as Peer;
			
			if (p != null)
			{
				// An undeleted peer is marked early, so it is described again the next time it
				// comes online.
				p.IsEarly = true;
				p.IsDeleted = false;
                m_os.Save(tr, p);
                
                if ((p.Characteristics & PeerCharacteristic.TRUSTED_PEER) == PeerCharacteristic.TRUSTED_PEER 
					|| p.Id == Data.PeerId)
                    Data.AddKnownPeerID(p.Id, p.PublicKey, p.Properties);
			}
        }

        #endregion
    }
}
