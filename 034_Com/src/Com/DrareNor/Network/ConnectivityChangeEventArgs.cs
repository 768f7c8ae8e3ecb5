/*
 * Event data carrying a peer's Guid and its NetworkState, both fixed at construction and exposed
 * only through getters.
 */
namespace Com.DrareNor.Network
{
	using System;

    public class ConnectivityChangeEventArgs : EventArgs
	{
		private readonly NetworkState _state;
		private readonly Guid _peerId;
		
		public ConnectivityChangeEventArgs(Guid pid,NetworkState ns)
		{
			_peerId = pid;
			_state = ns;
		}
	
		public NetworkState NetworkState{
			get{return _state;}
		}
		public Guid PeerId {
            get{return _peerId;}
        }
	}
}
