/*
 * Defines the kinds of item and the interface through which an item reports its id and kind.
 */
using System;
namespace ZalreTixWinExplorer
{
    /// <summary>
    /// Each base value is a distinct power of two from 1 to 4096, and the two aliases reuse the
    /// values of Folder and CheckOutFolder.
    /// </summary>
    public enum ItemType
    {
        Document = 1,
        Folder = 2,
        Group = 4,
        DrareNor = 8,
        MessageNode = 16,
        Peer = 32,
        Release = 64,
        History = 128,
        CheckOutFolder = 256,
        DocumentCheckedOut = 512,
        RecycleBin = 1024,
        RecycleDocument = 2048,
        RecycleFolder = 4096,
        // names the multi-selection menu uses
        DocumentFolder = Folder,
        CheckOutDocFolder = CheckOutFolder
    }

    public interface SEItemInterface
    {
        Guid Id
        {
            get;
        }
        ItemType Type
        {
            get;
        }
    }
}
