using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.ToolBox.Security
{
    /// <summary>
    /// The server check failed; ShowError tells whether the user is to see it.
    /// </summary>
    [Serializable]
    public class ZalreTixCheckException : EltaNexException
    {
        private readonly bool m_show_error;

        public ZalreTixCheckException(String m, bool showError)
            : base(m)
        {
            m_show_error = showError;
        }

        protected ZalreTixCheckException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
            // The key must match the one written in GetObjectData, or deserialization throws.
            m_show_error = i.GetBoolean("ShowError");
        }

        public bool ShowError
        {
            get { return m_show_error; }
        }

        /// <summary>
        /// Without this override, ShowError would be lost when the exception is serialized. The
        /// base fields are written first.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ShowError", m_show_error);
        }
    }
}
