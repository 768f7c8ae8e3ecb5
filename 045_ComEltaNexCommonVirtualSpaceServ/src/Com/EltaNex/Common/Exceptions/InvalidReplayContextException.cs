/*
 * Exception that can carry a message and, optionally, a Test delegate exposed by
 * CanReplayDelegate, which stays null unless the third constructor is used.
 */
using System;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Exceptions
{
    public class InvalidReplayContextException : Exception
    {
        readonly Test m_replayDel = null;
        
        public InvalidReplayContextException() { }
        public InvalidReplayContextException(string msg) : base(msg) { }
        public InvalidReplayContextException(string msg,Test rdel) : base(msg) { m_replayDel = rdel; }
        
        public Test CanReplayDelegate
        {
            get { return m_replayDel; }
        }
    }
}
