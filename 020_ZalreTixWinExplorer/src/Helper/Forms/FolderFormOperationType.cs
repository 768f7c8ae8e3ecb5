/*
 * Two values separating adding a folder from updating one; AddFolder is 0.
 */
namespace ZalreTixWinExplorer.Helper.Forms
{
    public enum FolderFormOperationType
    {
        AddFolder,
        UpdateFolder
    }
}
