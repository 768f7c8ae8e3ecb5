/*
 * Enumerates column value formats, stored as a short: string, numeric, date and file size.
 */
namespace Com.EltaNex.Common.UI.NextUI
{
    public enum UIColumnFormat : short
    {
        StringFormat,
        NumericFormat,
        DateFormat,
        FileSize
    }
}
