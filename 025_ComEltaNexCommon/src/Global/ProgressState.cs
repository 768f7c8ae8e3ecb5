/*
 * Progress lifecycle states; 3 is skipped, so Completed, Failed and Cancelled are 4, 5, 6.
 */
namespace Com.EltaNex.Common.Global
{
    public enum ProgressState
    {
        Created,
        Running,
        Paused,
        Completed = 4,
        Failed,
        Cancelled
    }
}
