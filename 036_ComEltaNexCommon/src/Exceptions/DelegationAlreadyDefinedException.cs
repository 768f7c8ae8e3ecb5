/*
 * Exception with no data of its own; its four constructors pass an optional message, inner
 * exception or serialization state straight to the EltaNexException base.
 */
using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.Exceptions
{

	[Serializable()]
	public class DelegationAlreadyDefinedException : EltaNexException
	{
		public DelegationAlreadyDefinedException ( ) : base ( )
		{
		}

		public DelegationAlreadyDefinedException ( string m ) : base ( m )
		{
		}

		protected DelegationAlreadyDefinedException (SerializationInfo i, StreamingContext c) : base ( i , c )
		{
		}

		public DelegationAlreadyDefinedException ( string m , System.Exception e )
			: base ( m, e )
		{
		}
	}
}
