/*
 * A serializable exception deriving from EltaNexException; each of its four constructors passes
 * its arguments unchanged to the base.
 */
using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;
namespace Com.EltaNex.Common.FileTransfer
{
    [Serializable]
	public class FileTransferDuplicateException : EltaNexException
	{
        public FileTransferDuplicateException() : base() { }
        public FileTransferDuplicateException(string m) : base(m) { }
        /// <summary>
        /// Runtime serialization calls this when rebuilding a serialized instance.
        /// </summary>
        protected FileTransferDuplicateException(SerializationInfo i, StreamingContext c) : base(i, c) { }
        public FileTransferDuplicateException(string m, Exception e) : base(m, e) { }
    }
}
