/*
 * Lists the two progress bar kinds: adding files and deleting.
 */
namespace Com.EltaNex.Applications.SEProgressBar
{
    public enum ProgressBarType
    {
        AddFile,
        Delete
    }
}
