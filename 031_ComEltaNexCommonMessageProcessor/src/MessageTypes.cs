namespace Com.EltaNex.Common.Network
{
    /// <summary>
    /// Fragment type byte of a multicast MessageHeader (the FRAGMENT_* values of MessageHeader).
    /// </summary>
    public enum MessageFragmentPosition : byte
    {
        FirstPart = MessageHeader.FRAGMENT_MESSAGE,
        Ask = MessageHeader.FRAGMENT_ASK_RESEND,
        Resend = MessageHeader.FRAGMENT_ANSWER_RESEND
    }

    /// <summary>
    /// Type byte a new multicast remoting header starts with; the channel sends its fragments as
    /// FirstPart.
    /// </summary>
    public enum MessageVersion : byte
    {
        MESSAGE_V2 = MessageHeader.FRAGMENT_MESSAGE
    }

    public enum TopLevelMessageType : byte
    {
        MFile = MessageHeader.FRAGMENT_MESSAGE
    }

    /// <summary>
    /// Upper 16 bits of a file transfer's causal event type: the File category.
    /// </summary>
    public enum HeadLevelMessageType : byte
    {
        MFile = (byte)Com.EltaNex.Common.Global.CausalEventCategory.File
    }

    public enum FileTransferStreamingType : byte
    {
        FileFragment = 1
    }
}
