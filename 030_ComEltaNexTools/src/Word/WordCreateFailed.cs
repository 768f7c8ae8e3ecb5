/*
 * Exception with a fixed message, optionally wrapping the error that stopped
 * CreateWorldApplication from starting Word.
 */
using System;

namespace Com.EltaNex.Tools.Word
{
	public class WordCreateFailed:WordHelperException
	{
		private static readonly string message = "Creating world application failed";  

		public WordCreateFailed():base(message){}

		public WordCreateFailed(Exception innerException):base(message,innerException){}
	}
}
