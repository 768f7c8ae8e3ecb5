namespace Com.EltaNex.Common.MessageProcessor
{
    /// <summary>
    /// This class stores the predefined constant for MessageProcessor service
    /// </summary>
    public class MessageProcessorConstants
    {
        //delay in resending
        public const short GUARD_RECEIVE_THREAD_IDLE_TIME = 1000;
        /// <summary>
        /// The services' guard loops use their own local copies of these values.
        /// </summary>
        public const short GUARD_SEND_THREAD_IDLE_TIME = 30000;
        //max and multiplicity
        public const short FRAGMENT_MAX_RESEND = 256;
        /// <summary>
        /// Used in the resend limit: count / 10 + 25, capped at 256.
        /// </summary>
        public const short FRAGMENT_MAX_RESEND_DIVIDER = 10;
    }
}
