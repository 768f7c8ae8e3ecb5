/*
 * Lets remote clients work with groups by loading group and peer objects by id and forwarding each
 * call to them. Results come back as X-prefixed DTOs built by ObjCreator. Most methods call Assert
 * first, then LoadGroup or LoadPeer. Where the lookup flag is false the result may be null, and
 * each method picks its own fallback: return false, return quietly, throw, or skip. Confirming a
 * registration fills the group's Credit buffer with its key and IV, decrypting them first when a
 * password is required. A static helper turns discovery results into a list of group DTOs with no
 * repeated ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using ZalreTix.Common;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
using ZalreTix.Server.State;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.PeerService;

namespace ZalreTix.Server
{
	internal class XGroupService : XBaseService, IXGroupService
	{
		public XGroupService(IServerStateContext context) : base(context)
		{
		}

		public bool IsDelegate(Guid peerId, Guid groupId)
		{
			Assert();
			IPeer peer = LoadPeer(peerId, false);
			IGroup group = LoadGroup(groupId, true);
			return group.IsDelegate(peer);
		}

		public bool IsModerator(Guid peerId, Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			return group.IsModerator(peerId);
		}

		/// <summary>
		/// Asks about the local peer by passing the global PeerId through the interface, so it gets
		/// the same checks as IsModerator.
		/// </summary>
		public bool AmModerator(Guid groupId)
		{
			return ((IXGroupService)this).IsModerator(Com.EltaNex.Common.Global.Data.PeerId, groupId);
		}

		public IList<XPeer> GetLeavedPeers(Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			List<IPeer> l = new List<IPeer>();
			group.GetLeavedPeers(l);
			return ObjCreator.CreatePeers(l);
		}

		/// <summary>
		/// Does no Assert and returns false for a group that does not load, so an unknown id reads
		/// as "nothing deleted".
		/// </summary>
		public bool HasDeletedItems(Guid gid)
		{
			IGroup group = LoadGroup(gid, false);
			if (group == null)
				return false;

			return group.DeletedObject.Count > 0;
		}

		public XPeer GetModerator(Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			IPeer peer = group.GetModerator();
			if (peer == null)
				return null;

			return ObjCreator.CreatePeer(peer);
		}

		public IList<XPeer> GetPeers(Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			List<IPeer> l = new List<IPeer>();
			group.GetPeers(l);
			return ObjCreator.CreatePeers(l);
		}

		public IList<XPeer> GetRevokedPeers(Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			List<IPeer> l = new List<IPeer>();
			group.GetRevokedPeers(l);
			return ObjCreator.CreatePeers(l);
		}

		public void SetDelegation(Guid peerId, Guid groupId, DateTime begin, DateTime end, string comment)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			IPeer peer = LoadPeer(peerId, false);
			group.SetDelegation(peer, begin, end, comment);
		}

		public void SetModerator(Guid peerId, Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			IPeer peer = LoadPeer(peerId, false);
			group.SetModerator(peer);
		}

		public bool? IsRegistered(Guid peerId, Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			return group.IsRegistered(peerId);
		}

		public bool IsRevoked(Guid peerId, Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			return group.IsRevoked(peerId);
		}

		public bool IsDeletedMember(Guid peerId, Guid groupId)
		{
			Assert();
			IPeer peer = LoadPeer(peerId, false);
			IGroup group = LoadGroup(groupId, true);
			return group.IsDeletedMember(peer);
		}

		/// <summary>
		/// An unknown group gives false instead of reaching group.IsMember.
		/// </summary>
		public bool IsMember(Guid peerId, Guid groupId)
		{
			Assert();
			IPeer peer = LoadPeer(peerId, false);
			IGroup group = LoadGroup(groupId, false);
			if (group == null)
				return false;

			return group.IsMember(peer);
		}

		/// <summary>
		/// Does nothing when either the group or the peer fails to load; the last argument passed
		/// to group.Join is always false here.
		/// </summary>
		public void Join(Guid gid, Guid pid, string m)
		{
			Assert();
			IPeer peer = LoadPeer(pid, false);
			IGroup group = LoadGroup(gid, false);
			if (group != null && peer != null)
			{
				group.Join(peer, m,false);
			}
		}

		/// <summary>
		/// A missing group raises ArgumentNullException. The peer is not null-checked here and is
		/// passed through as loaded.
		/// </summary>
		public void Unrevoke(Guid gid, Guid pid, string m)
		{
			Assert();
			IPeer peer = LoadPeer(pid, false);
			IGroup group = LoadGroup(gid, false);
			if (group == null)
				throw new ArgumentNullException();

			group.Unrevoke(peer, m);
		}

		public void Update(Guid gid, string newName, string newDescr)
		{
			// Normalises the name before validating it, so the check and the stored Name see the
			// same string.
			newName = StringUtilities.Genuine(newName);
			XEnvironment.CheckName(newName, XEnvironment.XType.Group);

			IGroup group = LoadGroup(gid, false);
			group.Name = newName;
			group.Description = newDescr;
			group.CommitChanges();
		}

		public XGroup CreateGroup(string n, string d, XGroupType gt, List<Guid> members, Guid moderator, string password, bool passwordRequired, List<XPeerObjectPermission> xlistCustomPerm, XPeerObjectPermission xdefaultPerm)
		{
			n = Remote.Dto.XObject.Genuine(n);
			XEnvironment.CheckName(n, XEnvironment.XType.Group);

			List<IPeer> listPeer = new List<IPeer>();
			IPeer modPeer = null;
			
			// Each member id is loaded through PeerService. modPeer is set only if the moderator
			// id appears in members; otherwise it stays null when passed on.
			foreach (Guid peer in members)
			{
				IPeer p = PeerService.LoadPeerById(peer);
				listPeer.Add(p);
				if(peer==moderator)
					modPeer = p;			
			}

			IGroup group;

			// Custom permissions are used only when both the list and the default are given. If
			// either is null, the group is created without them.
			if (xlistCustomPerm == null || xdefaultPerm == null)
				group = GroupService.CreateGroup(n, d, ObjCreator.CreateGroupType(gt), listPeer, modPeer, password, passwordRequired);
			else
			{
				// Each DTO permission becomes a Permission, with its Perm value converted to an
				// int by XPermission.GetIntFrom.
				List<Permission> listCustomPerm = xlistCustomPerm.Select(perm => new Permission(perm.ObjectId, perm.PeerId, Remote.Dto.XPermission.GetIntFrom(perm.Perm))).ToList();
				Permission defaultPerm = new Permission(xdefaultPerm.ObjectId, xdefaultPerm.PeerId, Remote.Dto.XPermission.GetIntFrom(xdefaultPerm.Perm));
				group = GroupService.CreateGroupMode(n, d, ObjCreator.CreateGroupType(gt), listPeer, modPeer, password, passwordRequired, listCustomPerm, defaultPerm);
			}
			
			return ObjCreator.CreateGroup(group);
		}

		/// <summary>
		/// Loads directly through GroupService and throws ArgumentException for an unknown id.
		/// </summary>
		public void RemoveDelegation(Guid gid, DateTime dt)
		{
			IGroup group = GroupService.LoadGroupById(gid);
			if (group == null)
				throw new ArgumentException();

			group.RemoveDelegation(dt);
		}

		/// <summary>
		/// Lock and UnLock quietly ignore an id that does not load.
		/// </summary>
		public void Lock(Guid groupId)
		{
			IGroup group = GroupService.LoadGroupById(groupId);
			if (group != null)
				group.Locked = true;
		}

		public void UnLock(Guid groupId)
		{
			IGroup group = GroupService.LoadGroupById(groupId);
			if (group != null)
				group.Locked = false;
		}

		/// <summary>
		/// A group that cannot be loaded reports as locked, so callers treat missing groups as
		/// unusable.
		/// </summary>
		public bool IsLocked(Guid groupId)
		{
			IGroup group = GroupService.LoadGroupById(groupId);
			if (group == null)
				return true;

			return group.Locked;
		}

		public void AskForActionForPeer(Guid pid, Guid groupId, Guid confid, XGroupAction a, Dictionary<string, object> parameters)
		{
			IGroup group = LoadGroup(groupId, true);
			GroupAction gra = ObjCreator.Create(a);
			group.AskForActionForPeer(pid, confid, gra, parameters);
		}

		public void AskForAction(XPeer peer, Guid groupId, Guid confiId, XGroupAction a, string message)
		{
			IGroup group = LoadGroup(groupId, false);
			if (group == null)
				return;

			// Falls back to a peer built from the DTO when the peer is not stored locally, so
			// requests can name peers that are not yet known here.
			IPeer ipeer = LoadPeer(peer.Id, false) ?? ObjCreator.CreatePeer(peer);

			GroupAction ga = ObjCreator.Create(a);
			group.AskForAction(ipeer, confiId, ga, message);
		}

		public void DeletePeerLocally(Guid peerId, Guid groupId, bool logical)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			group.DeletePeerLocally(peerId, logical);
		}

		public void Revoke(Guid peerId, Guid groupId, string message)
		{
			IGroup group = LoadGroup(groupId, true);
			IPeer peer = LoadPeer(peerId, true);
			// An empty or null message is replaced by "-", so Revoke always receives some text.
			group.Revoke(peer, String.IsNullOrEmpty(message) ? "-" : message);
		}

		public void ConfirmRegistration(Guid groupId, string password)
		{

			Assert();
			IGroup group = LoadGroup(groupId, true);

			// Registration is confirmed and the welcome step runs only when the password check
			// passes. A failed check throws out of PasswordCheck instead of returning false.
			if (PasswordCheck(group, password))
			{
				group.ConfirmRegistration(true);
				GroupService.SecuredWelcomePeerRemoteChecked(group);
			}

		}


		public void RefuseRegistration(Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			group.ConfirmRegistration(false);
		}

		/// <summary>
		/// Fills group.Credit with the group key followed by its IV, then sets AccessGranted. With
		/// a password, the stored Key and IV are RC2-decrypted first; without one, they are copied
		/// as they are.
		/// </summary>
		private bool PasswordCheck(IGroup group, string password)
		{
			if (group.PasswordRequired)
			{
				try
				{
					if (String.IsNullOrEmpty(password))
						throw new ArgumentNullException("password");

					// The ASCII bytes of the password are hashed and hex-encoded, then compared as
					// text with the stored group.Password.
					string passwordHash = SymmetricHelper.ArrayToHexString(HashAlgorithm.ComputeHash(System.Text.Encoding.ASCII.GetBytes(password)));

					if (group.Password != passwordHash)
						throw new Exception("Invalid password");

					SymmetricAlgorithm sa = SymmetricAlgorithm.Create("RC2");
					byte[] key = SymmetricHelper.CreatePasswordKey(password, "RC2", "SHA1");
					sa.Key = key;
					// RC2's block size is 64 bits, so the IV takes the first 8 of the 16 bytes of
					// the group id.
					byte[] iv = new byte[sa.BlockSize / 8];
					Array.Copy(group.Id.ToByteArray(), iv, sa.BlockSize / 8);
					sa.IV = iv;
					byte[] decryptedKey = SymmetricHelper.DeCryptData(sa, group.Key, 0, group.Key.Length);
					byte[] decryptedIV = SymmetricHelper.DeCryptData(sa, group.IV, 0, group.IV.Length);
					// The key goes at offset 0 and the IV directly after it. For a 16-byte
					// decrypted key, the IV occupies offsets 16 onward.
					Array.Copy(decryptedKey, 0, group.Credit, 0, decryptedKey.Length);
					Array.Copy(decryptedIV, 0, group.Credit, decryptedKey.Length, decryptedIV.Length);
					group.AccessGranted = true;
				}
				catch
				{
					group.AccessGranted = false;
					throw;
				}
			}
			else
			{
				Array.Copy(group.Key, 0, group.Credit, 0, group.Key.Length);
				Array.Copy(group.IV, 0, group.Credit, group.Key.Length, group.IV.Length);
				group.AccessGranted = true;
			}

			return group.AccessGranted;

		}

		public void AddSearchedGroup(XGroup group)
		{
			Assert();
			if (group == null)
				throw new ArgumentNullException("group");

			// A group not held locally is built from the DTO, and any missing Key or IV is
			// replaced by a new array of the manager's configured size.
			IGroup g = LoadGroup(group.Id, false);
			bool changed = false;
			if (g == null)
			{
				g = new Group();
				((Group)g).Id = group.Id;
				ObjCreator.UpdateGroup(g, group);

				if (g.Key == null)
					g.Key = new byte[GroupManager.SYMALGO_KEY_SIZE];

				if (g.IV == null)
					g.IV = new byte[GroupManager.SYMALGO_BLOCK_SIZE];

				changed = true;
			}
			else
			{
				// An existing group is committed again only when it is still early or when its
				// name differs from the one resolved from its author.
				changed = g.IsEarly ? true : changed;
			}
			changed = g.Name != Group.m_manager.ResolveName(g, g.Author) ? true : changed;
			if (g.IsDeleted)
				g.Undelete();

			if (changed)
				g.CommitLocally();

			// Clients get a GroupCreated event every time, whether or not anything was committed.
			XGroupEventArgs e = new XGroupEventArgs(ObjCreator.CreateGroup(g), null, String.Empty, XGroupState.Unknown);
			Context.RemoteServer.UpdateClients(EventType.GroupCreated, e);
		}

		public void CancelRefuse(Guid gid)
		{
			GroupService.CancelRefuse(gid);
		}
		
		public void DiscoverPeersOnLan(Guid sid, string pat)
		{
			Assert();
			// The search pattern is prefixed with the network scope, so "abc" becomes "lan:abc";
			// the WAN variant sends "wan:abc".
			GroupService.DiscoverGroups(sid, "lan:" + pat);
		}
		
		public void DiscoverPeersOnWan(Guid sid, string pat)
		{
			Assert();
			GroupService.DiscoverGroups(sid, "wan:" + pat);
		}

		public XGroup LoadGroupById(Guid groupId)
		{
			Assert();
			IGroup group = GroupService.LoadGroupById(groupId);
			if (group != null)
				return ObjCreator.CreateGroup(group);
			return null;
		}
		
		public List<XDelegation> FindDelegations(Guid gid)
		{
			Assert();
			IGroup group = LoadGroup(gid, true);
			if (group == null)
				return null;

			List<IDelegation> l = new List<IDelegation>();
			group.FindDelegations(l);
			List<XDelegation> dels = new List<XDelegation>(l.Count);
			dels.AddRange(l.Select(del => new XDelegation(del.Id, del.GroupId, del.PeerId, del.Begin, del.End, del.Comment)));
			return dels;
		}

		public void AskForJoin(Guid groupId, string message)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			// AmRegistered must be explicitly false, not null, and the local peer still a member.
			// Its stale entry is then removed before a fresh Join request is sent with an empty
			// confirmation id.
			if (group.AmRegistered == false && group.AmRegistered != null && group.IsMember(PeerService.Local))
			{
				group.DeletePeerLocally(Com.EltaNex.Common.Global.Data.PeerId, false);
			}
			group.AskForAction(PeerService.Local, Guid.Empty, GroupAction.Join, message);
		}

		public void SetAccessGranted(Guid groupId, bool access)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			group.AccessGranted = access;
			group.CommitLocally();
		}

		public void DeleteLocally(Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			group.DeleteLocally();
		}

		public void Delete(Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			group.Delete();
		}

		public void Drop(Guid gid)
		{
			Assert();
			IGroup group = LoadGroup(gid, false);
			if (group != null)
				Group.m_manager.Drop(group);
		}

		public bool IsLeft(Guid peerId, Guid groupId)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			// The local peer's status comes from the group's own AmLeft flag; other peers are
			// looked up through GroupService.
			if (peerId == Com.EltaNex.Common.Global.Data.PeerId)
				return group.AmLeft;
			return GroupService.IsLeft(groupId, peerId);
		}

		public void Leave(Guid peerId, Guid groupId, string message)
		{
			Assert();
			IGroup group = LoadGroup(groupId, true);
			IPeer peer = LoadPeer(peerId, false);
			group.Leave(peer, message);
		}
		
		public void SendMessage(Guid gid, String message)
		{
			Assert();
			IGroup group = GroupService.LoadGroupById(gid);
			// An unknown group raises NullReferenceException with the id in its message.
			if (group == null)
				throw new NullReferenceException(String.Format("Group {0} not found", gid));

			group.SendMessage(message);
		}
		
		public List<Guid> GetAllDocuments(Guid gid)
		{
			Assert();
			List<Guid> result = Group.m_manager.GetAllDocuments(gid);
			return result;
		}
		
		public int CountDocumentsAndFolders(Guid gid)
		{
			Assert();
			int result = Group.m_manager.CountDocumentsAndFolders(gid);
			return result;
		}
		
		public List<Guid> GetAllFolders(Guid gid)
		{
			Assert();
			List<Guid> result = Group.m_manager.GetAllFolders(gid);
			return result;
		}

		public IList<XGroup> GetGroupsOfPeer(Guid peerId)
		{
			// The single-argument overload asks for joined groups only.
			return ((IXGroupService)this).GetGroupsOfPeer(peerId, true);
		}

		public IList<XGroup> GetGroupsOfPeer(Guid peerId, bool onlyJoinedGroup)
		{
			// Returns null, not an empty list, when the peer does not load.
			IPeer peer = LoadPeer(peerId, false);
			if (peer == null)
				return null;

			List<IGroup> l = new List<IGroup>();
			GroupService.GetGroupsOfPeer(l, peer, onlyJoinedGroup);
			List<XGroup> result = new List<XGroup>();

			foreach (IGroup g in l)
			{
				result.Add(ObjCreator.CreateGroup(g));
			}
			return result;
		}

		public IList<XGroup> GetKnownGroups()
		{
			List<IGroup> l = new List<IGroup>();
			GroupService.GetKnownGroups(l);
			List<XGroup> result = l.Select(group => ObjCreator.CreateGroup(group)).ToList();
			return result;
		}
		
		public static List<XGroup> CreateGroupDiscoverList(IList ml, IGroupService groupService, XObjectCreator objectCreator, Guid pid)
		{
			List<Guid> known = new List<Guid>();
			List<XGroup> result = new List<XGroup>();
			foreach (object o in ml)
			{
				Guid id;
				// An item is accepted only if it is an IGroup with a non-empty id not yet seen and
				// a type other than Personal. The id is captured inside the condition.
				if (o is IGroup && ((IGroup)o).Id != Guid.Empty && !known.Contains(id = ((IGroup)o).Id) && ((IGroup)o).Type != GroupType.Personal)
				{
					IGroup group = (IGroup)o;
					// A locally stored copy replaces the discovered object. If the service already
					// knows that group, the item is skipped without being added to known.
					IGroup g = groupService.LoadGroupById(group.Id);
					if (g != null)
					{
						group = g;
						if (groupService.IsKnownGroup(group.Id))
						{
							continue;
						}
					}
					// Recording the id means a later duplicate in ml is dropped. For example, two
					// entries with the same id that is not stored locally yield one result.
					known.Add(id);
					result.Add(objectCreator.CreateGroup(group));
				}
			}
			return result;
		}
	}
}
