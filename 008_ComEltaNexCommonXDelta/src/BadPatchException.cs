using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;
namespace Com.EltaNex.Common.XDelta
{
	/// <summary>
	/// Thrown when a patch stream is corrupt or doesn't apply to the given source.
	/// </summary>
	[Serializable]
	public class BadPatchException : EltaNexException
	{
		public BadPatchException(string m) : base(m) { }
		protected BadPatchException(SerializationInfo i, StreamingContext c) : base(i, c) { }
	}
}
