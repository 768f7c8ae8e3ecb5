/*
 * Two option values: Files is 1 and Directories is 2.
 */
namespace ZalreTixWinExplorer.Helper
{
    public enum FilesAndDirectoriesOptions
    {
        Files = 1,
        Directories = 2
    }
}
