/*
 * Internal, int-backed codes numbering file message steps from zero to three.
 */
namespace Com.EltaNex.Common.P2P
{
    internal enum FileMessageSteps : int
    {
        NewVersionInfo = 0,
        AskForSimpleFileTransfer = 1,
        AskFileInfo = 2,
        SimpleFileReceived = 3
    }
}
