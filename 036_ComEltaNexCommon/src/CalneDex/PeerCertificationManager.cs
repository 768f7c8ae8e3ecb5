/*
 * Parses, stores and checks peer certificates. A bencoded certificate becomes a PeerCertification,
 * is saved as the peer's single row in t_peer_certif, and then sets or clears the peer's Verified
 * characteristic. Email addresses are kept only as a lowercase hex SHA-1 of the address joined
 * with ";" and a peer id, so a check rehashes a candidate address and compares the strings.
 * SavePeerCertif runs the delete, insert and peer update in one activity, and aborts it and
 * rethrows on any exception.
 */
using System;
using System.Data;

using MonoTorrent.BEncoding;

using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.ToolBox.Validation;
using Com.EltaNex.Common.Global;
using System.Text;
using System.Security.Cryptography;

namespace Com.EltaNex.Common.CalneDex
{
	class PeerCertification
	{
		private Guid pid;
		/// <summary>
		/// Holds the hash taken from the certificate, not a readable address.
		/// </summary>
		private string email;
		/// <summary>
		/// Set only by ParsePeerCertif, and only when the certificate has a clearEmail key.
		/// </summary>
		private string clearEmail;
		private string cert;

		public PeerCertification(Guid pid, string email, string cert)
		{
			this.pid = pid;
			this.email = email;
			this.cert = cert;
		}

		public Guid PeerId
		{
			get { return this.pid; }
		}
		public string Email
		{
			get { return this.email; }
		}
		public string ClearEmail
		{
			get { return this.clearEmail; }
			set { this.clearEmail = value; }
		}
		/// <summary>
		/// Hashes the candidate address with this certificate's own peer id. A null or empty
		/// address returns false without hashing.
		/// </summary>
		public bool CompareEmailTo(string mail)
		{
			if (string.IsNullOrEmpty(mail))
				return false;
			else
				return HashEmail(this.pid, mail) == this.email;
		}
		/// <summary>
		/// Same check, but hashes with the given peer id instead of the stored one.
		/// </summary>
		public bool CompareEmailTo(Guid peerId, string mail)
		{
			if (string.IsNullOrEmpty(mail))
				return false;
			else
				return HashEmail(peerId, mail) == this.email;
		}
		public string Certificate
		{
			get { return this.cert; }
		}

		internal static string HashEmail(Guid pid, string email)
		{
			SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
			string content = email + ";" + pid;
			return ConvertToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(content)));
		}

		/// <summary>
		/// Each byte becomes two lowercase hex digits, for example 0x0A gives "0a", so a 20-byte
		/// SHA-1 digest yields 40 characters.
		/// </summary>
		private static string ConvertToHex(byte[] bytes)
		{
			StringBuilder builder = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				builder.AppendFormat("{0:x2}", b);
			return builder.ToString();
		}
	}

	class PeerCertificationManager
	{
		public static PeerCertification LoadPeerCertif(Guid pid)
		{
			PeerCertification result = null;
			using (DbDataReader reader = DbManager.ExecuteReader((IDbTransaction)null, "SELECT fk_peer_id,certif_date,certif_name,certif_sign FROM t_peer_certif WHERE fk_peer_id=@pid",
				new IDbDataParameter[] { DbManager.GetDbParameter("@pid", pid) }))
			{
				// Only the first row is read. With no row the method returns null. certif_name is
				// used as the email hash and certif_sign as the certificate, and certif_date is
				// not read.
				if (reader.Read())
				{
					result = new PeerCertification(reader.GetGuid(0), reader.GetString(2), reader.GetString(3));
				}
				reader.Close();
			}
			return result;
		}
		public static PeerCertification ParsePeerCertif(BEncodedDictionary cert)
		{
			BEncodedDictionary cdict = (BEncodedDictionary)cert[new BEncodedString("certif")];
			// The stored certificate text is the UTF-8 re-encoding of the whole certif
			// subdictionary.
			PeerCertification result = new PeerCertification(new Guid(((BEncodedString)cdict[new BEncodedString("pid")]).Text),
				((BEncodedString)cdict[new BEncodedString("email")]).Text,
				Encoding.UTF8.GetString(((BEncodedDictionary)cert[new BEncodedString("certif")]).Encode(Encoding.UTF8)));
			if (cert.ContainsKey(new BEncodedString("clearEmail")))
				result.ClearEmail = ((BEncodedString)cert[new BEncodedString("clearEmail")]).Text;
			return result;
		}
		public static PeerCertification SavePeerCertif(Peer p, BEncodedDictionary cert)
		{
			IPeerService ps = PeerServiceSingleton.Get();
			IObjectService os = ObjectServiceSingleton.Get();
			PeerCertification result;
			IDbTransaction trans = DbManager.StartActivity();
			try
			{
				result = ParsePeerCertif(cert);
				IDbDataParameter[] param =
				{
					DbManager.GetDbParameter("@pid", p.Id),
					DbManager.GetDbParameter("@d", TimeManager.Now),
					DbManager.GetDbParameter("@mail", result.Email),
					DbManager.GetDbParameter("@sign", result.Certificate)
				};
				// Deleting first keeps at most one certificate row per peer.
				int ret = DbManager.ExecuteNonQuerySimple(trans, "DELETE FROM t_peer_certif WHERE fk_peer_id=@pid", new IDbDataParameter[] { DbManager.GetDbParameter("@pid", p.Id) });
				ret = DbManager.ExecuteNonQuerySimple(trans, "INSERT INTO t_peer_certif(fk_peer_id,certif_date,certif_name,certif_sign) VALUES(@pid,@d,@mail,@sign)", param);
				// The peer is reloaded and updated only when the insert affected a row.
				if (ret > 0)
				{
					p = ps.LoadPeerById(p.Id) as Peer;
					if (p != null)
					{
						if (result.CompareEmailTo(p.Id, p.Email))
						{
							p.Characteristics |= SEInterfaces.PeerCharacteristic.Verified;
						}
						else
						{
							// A clear email is adopted only for a peer other than the local one,
							// when it is a valid address and its hash matches the certificate.
							if (p.Id != Data.PeerId && ValidationUtils.IsValidEmailAddress(result.ClearEmail) && result.CompareEmailTo(p.Id, result.ClearEmail))
							{
								p.Email = result.ClearEmail;
								p.Characteristics |= SEInterfaces.PeerCharacteristic.Verified;
							}
							else
								p.Characteristics &= ~SEInterfaces.PeerCharacteristic.Verified;
						}
						os.Save(trans, p);
					}
				}
				DbManager.CompleteActivity(trans);
			}
			catch
			{
				DbManager.AbortActivity(trans);
				throw;
			}
			return result;
		}
	}
}
