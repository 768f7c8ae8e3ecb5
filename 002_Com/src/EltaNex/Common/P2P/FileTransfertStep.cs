/*
 * Byte-sized codes for file transfer steps, where zero marks an unknown step.
 */
namespace Com.EltaNex.Common.P2P
{
    public enum FileTransfertStep : byte
    {
        Unknown = 0,
        AskForFile = 1,
        SendPieces = 2,
        CannotSend = 3,
        RequestInfo = 4,
        DocumentInfo = 5
    }
}
