using System;
using System.Collections.Generic;
using Com.EltaNex.Common.VirtualSpaceService;


namespace ZalreTix1_1.UI.Panes
{
	/// <summary>
	/// This class contains arguments of Found event.
	/// </summary>
	public class FoundEventArgs : EventArgs
	{
		private readonly IList<ISEObject> objects;

		private readonly bool peers;

		/// <summary>
		/// Indicates whether to search through entity's peers.
		/// </summary>
		public bool Peers
		{
			get { return peers; }
		}


		public FoundEventArgs(IList<ISEObject> objects, bool peers)
		{
			// The list is stored as given, not copied, and null is not rejected, so changes made
			// by the caller later show through Objects.
			this.objects = objects;
			this.peers = peers;
		}

		/// <summary>
		/// Collection of objects that were found.
		/// </summary>
		public IList<ISEObject> Objects
		{
			get { return objects; }
		}
	}
}
