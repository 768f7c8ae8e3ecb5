/*
 * Exception type with only a parameterless constructor, carrying no message or extra data.
 */
using System;

namespace Com.EltaNex.Common.Exceptions
{
    public class InvalidMethodScopeException : Exception
    {
        public InvalidMethodScopeException()
            : base() { }
            
    }
}
