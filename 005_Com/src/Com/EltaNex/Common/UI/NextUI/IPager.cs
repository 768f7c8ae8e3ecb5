/*
 * Declares paging state: a read-only page count and a settable page index.
 */
namespace Com.EltaNex.Common.UI.NextUI
{
    public interface IPager
    {
        int PageCount { get; }
        int PageIndex { get; set; }
    }
}
