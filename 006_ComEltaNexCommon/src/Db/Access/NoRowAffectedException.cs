/*
 * Serializable exception type carrying no message, derived from EltaNexException.
 */
using System;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.Db.Access
{
    [Serializable]
    public class NoRowAffectedException : EltaNexException
    {
        public NoRowAffectedException() : base() { }
    }
}
