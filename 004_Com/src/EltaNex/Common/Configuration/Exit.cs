/*
 * Outcomes a configuration form can report: confirmed, cancelled, or applied.
 */
namespace Com.EltaNex.Common.Configuration
{
    public enum Exit
    {
        Ok,
        Cancel,
        Applied
    }
}
