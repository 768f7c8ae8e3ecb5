using System;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.GroupService {
	/// <summary>
	/// Peer not found exception
	/// </summary>
	[Serializable()]
	public class GroupPeerNotFoundException : EltaNexException {

		/// <summary>
		/// Default constructor
		/// </summary>
		public GroupPeerNotFoundException() : base() { }

	}
}
