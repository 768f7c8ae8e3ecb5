using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Localization;

namespace Com.EltaNex.Common.MessageProcessor
{
	/// <summary>
	/// Exception thrown by MessageProcessor and other classes.
	/// </summary>
	[Serializable()]
	public sealed class MessageProcessorException: System.Exception
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the MessageProcessorException class.
		/// </summary>
		public MessageProcessorException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the MessageProcessorException class.
		/// </summary>
		/// <param name="message">A message describing the error.</param>
		public MessageProcessorException(string message): base( message )
		{
#if TRACE
			Trace.WriteLine( LocalizedString.Get( "exception_caught" ) + message );
#endif
		}

		/// <summary>
		/// Initializes a new instance of the MessageProcessorException class.
		/// </summary>
		/// <param name="info">The information about the exception.</param>
		/// <param name="context">The context of the exception.</param>
		private MessageProcessorException(SerializationInfo info, StreamingContext context): base( info, context )
		{
		}

		/// <summary>
		/// Initializes a new instance of the MessageProcessorException class.
		/// </summary>
		/// <param name="message">A message describing the error.</param>
		/// <param name="inner">The inner exception.</param>
		public MessageProcessorException(string message, System.Exception inner): base( message, inner )
		{
#if TRACE
			Trace.WriteLine( LocalizedString.Get( "exception_caught" ) + message );
#endif
		}
		#endregion
	}
}
