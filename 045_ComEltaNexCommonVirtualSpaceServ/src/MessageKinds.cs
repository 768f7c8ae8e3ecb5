using Com.EltaNex.Common.Network;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	/// <summary>
	/// Type byte of the header of an invocation sent by the virtual space (a new message, sent in fragments).
	/// </summary>
	public enum EventMessageType : byte
	{
		Invocation = MessageHeader.FRAGMENT_MESSAGE
	}

	/// <summary>
	/// Type byte of the header of a causal call sent by the object sink.
	/// </summary>
	public enum PaquetKind : byte
	{
		CausalPaquet = MessageHeader.FRAGMENT_MESSAGE
	}
}
