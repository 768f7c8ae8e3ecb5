using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.ToolBox.Security
{
    /// <summary>
    /// The server blocks this installation; always shown.
    /// </summary>
    [Serializable]
    public class ZalreTixBlockException : ZalreTixCheckException
    {
        /// <summary>
        /// ShowError is fixed to true, so a block can never be built as a hidden error.
        /// </summary>
        public ZalreTixBlockException(String m)
            : base(m, true)
        {
        }

        protected ZalreTixBlockException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
