namespace Com.EltaNex.Common.MessageProcessor
{
	using System;
	
	using Com.EltaNex.Common.Global;
	using Com.EltaNex.Common.Network;
	
	// Each ASM server implements ISpecificMessageProcessor for each MessageProcessor
	public interface ISpecificMessageProcessor
	{
		// Check internal state of the ISpecificMessageProcessor and exception
		// if anomaly. This method exists to satisfy tests.
		void AssertState ();
		
		// Process a message received
		void Process (MessageHeader mh, IMMessage msg);
		
		// Send a message to the other peer
		void Send (MessageHeader mh, IMMessage msg);
		
		// Get unique name of the MessageProcessor. Two different
		// ISpecificMessageProcessor have two different names.
		string Name {get;}
		
		// Get a description of the role of the MessageProcessor
		string Description {get;}
		
		// The ASM server on which this MessageProcessor lives
		IMessageProcessorService Service {get;set;}
		
		// Category of CausalEvent this MessageProcessor
		// can handle.
		CausalEventCategory Category {get;}
		
		// Find message by MessageHeader or if not exist,
		// create one.
		
		// The MessageHeader can be:
		//    - creation message : the ServiceGuid is Guid.Empty
		//    - return message   : the ServiceGuid is the from ASM identifier
		IMMessage FindOrCreateMessage (MessageHeader mh);
		
		// Find a message by its identifier
		IMMessage FindMessage (Guid id);
		
		// Notify the message its transaction is completed
		void CloseMessage (Guid id);
		
		// Remove a message from the ISpecificMessageProcessor queue
		void UnregisterMessage (IMMessage msg);
		
		// Notify a message was lost during network transmission
		void LostMessage (Guid id);
		
		// Write MessageHeader to an external storage
		void SerializeMessageHeader (Guid id);
		
		// Immediately terminate the ISpecificMessageProcessor
		void Close ();
	}
}
